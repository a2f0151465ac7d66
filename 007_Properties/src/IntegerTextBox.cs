using System;
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Text box that accepts only integer values.
/// </summary>
public sealed class IntegerTextBox : TextBox
{
    /// <summary>
    /// default constructor
    /// </summary>
	public IntegerTextBox()
	{
		// Validation must be on for the Validating event to fire when focus leaves the box.
		this.CausesValidation = true;
        Validating += TextBox_Validating;
	}

    /// <summary>
    /// checks that the value is numeric
    /// </summary>
    private void TextBox_Validating(object sender, CancelEventArgs e)
    {
            try
            {
                // Empty text, non-digits and values beyond the Int32 range all fail to parse and
                // are rejected.
                Int32 val = Int32.Parse(Text);

            }
            catch (Exception )
            {            
                // Cancelling keeps focus in the box until the user enters a valid integer.
                e.Cancel =true;
                MessageBox.Show(ResourceStrings.LocalizedString045(),ResourceStrings.LocalizedString052(),
                            MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
    }
}
