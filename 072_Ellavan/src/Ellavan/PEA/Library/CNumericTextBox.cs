/*
 * A TextBox that, on validation, parses its text as an Int32 and pulls a value outside
 * MinValue..MaxValue back to the nearest bound. Text that does not parse keeps focus in the box
 * and shows an error message.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Ellavan.PEA.Library
{
    public class CNumericTextBox : TextBox
    {
        private int m_Min = 0;

        private int m_Max = Int32.MaxValue;

        public CNumericTextBox()
        {
            this.CausesValidation = true;
            this.Validating += new CancelEventHandler(CNumericTextBox_Validating);
        }
        
        public int MaxValue 
        { get { return m_Max; } set { m_Max = value; } }
        
        public int MinValue 
        { get { return m_Min; } set { m_Min = value; } }

        /// <summary>
        /// Runs because CausesValidation is on. The bound checks use the parsed value, so with the
        /// default range 0 to Int32.MaxValue the text "-5" becomes "0".
        /// </summary>
        void CNumericTextBox_Validating(object sender, CancelEventArgs e)
        {
            try
            {   
                int iValue = Int32.Parse(this.Text);                
                e.Cancel = (iValue > m_Max);
                if (e.Cancel)
                    this.Text = m_Max.ToString();
                    
                e.Cancel = (iValue < m_Min);
                if (e.Cancel)
                    this.Text = m_Min.ToString();
            }
            catch (Exception)
            {
                // Empty text, non-numeric text, or a number beyond the Int32 range makes Parse
                // throw, so execution lands here.
                e.Cancel = true;
                System.Windows.Forms.MessageBox.Show( ResourceStrings.GetLocalizedString48(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }
    }
}
