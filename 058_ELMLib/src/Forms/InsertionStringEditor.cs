using System;
using System.Windows.Forms;

namespace ELMLib.Forms
{
    /// <summary>
    /// Dialog for one insertion string of a filter: its index in the event's parameters and the mask
    /// it must match.
    /// </summary>
    public class InsertionStringEditor : Form
    {
        private readonly NumericUpDown numIndex;
        private readonly TextBox txtMask;

        public InsertionStringEditor(int index, string strMask)
        {
            Text = "Insertion String";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(320, 110);

            var lblIndex = new Label { Text = "Index:", Left = 10, Top = 14, Width = 60 };
            numIndex = new NumericUpDown { Left = 80, Top = 10, Width = 80, Minimum = 1, Maximum = ushort.MaxValue };
            numIndex.Value = Math.Max(1, Math.Min(index, ushort.MaxValue));
            var lblMask = new Label { Text = "Mask:", Left = 10, Top = 44, Width = 60 };
            txtMask = new TextBox { Left = 80, Top = 40, Width = 230, Text = strMask };
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 150, Top = 75, Width = 75 };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 235, Top = 75, Width = 75 };
            Controls.AddRange(new Control[] { lblIndex, numIndex, lblMask, txtMask, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public int Index
        {
            get { return (int)numIndex.Value; }
        }

        public string StrMask
        {
            get { return txtMask.Text; }
        }

        /// <summary>
        /// Puts the focus back on the index, which another insertion string already uses.
        /// </summary>
        public void SelectIndex()
        {
            numIndex.Select(0, numIndex.Text.Length);
            numIndex.Focus();
        }
    }
}
