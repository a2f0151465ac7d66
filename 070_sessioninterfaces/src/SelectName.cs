using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sessioninterfaces
{
    public partial class SelectName : Form
    {
        /// <summary>
        /// Tracks whether the grey placeholder text has been cleared, so it is cleared only once.
        /// </summary>
        private bool _isInit;
        private bool _usingValidator;
        private IValidator<string> _validator;

        // Default simple constructor, set flags to false.
        public SelectName()
        {
            InitializeComponent();
        }

        // Constructor that receive custom validator object. Call InitializeComponent(),
        // throw exception if given validator object was null, set flags.
        public SelectName(IValidator<string> validator)
            : this()
        {
            // The validator is required here. Use the parameterless constructor to skip
            // validation.
            if (validator == null)
                throw new ArgumentNullException("Given validator object was null.");

            _validator = validator;
            _usingValidator = true;
        }

        // Handle mouse click event on textBox1. If click occured first time clear textbox1
        // and change text color to default color.
        private void TextBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // Both mouse click and focus entry clear the placeholder, whichever happens first.
            if (_isInit == false)
            {
                _isInit = true;
                ClearTextBox1AndChangeColor();
            }
        }

        private void ClearTextBox1AndChangeColor()
        {
            textBox1.Text = string.Empty;
            // Switches from the GrayText placeholder colour to normal text.
            textBox1.ForeColor = SystemColors.WindowText;
        }

        // Validating event handler. If given text not valid calls ErrorProvider
        // and cancel closing of the form otherwise valid new name and return it.
        private void textBox1_Validating(object sender, CancelEventArgs e)
        {
            if (_usingValidator == true)
            {
                string message = string.Empty;

                if (_validator.Validate(ItemName, out message) == false)
                {
                    errorProvider1.SetError(textBox1, message);
                    // Cancelling keeps focus in the box, so OK cannot close the form. Cancel has
                    // CausesValidation off, so it still closes.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Get filter or profile name.
        /// </summary>
        public string ItemName
        {
            // Returns the placeholder text if the user never entered the box.
            get { return this.textBox1.Text; }
        }

        private void TextBox1_Enter(object sender, EventArgs e)
        {// Editing stars if user entered the filed. Should ve activated only first time.
            if (_isInit == false)
            {
                _isInit = true;
                ClearTextBox1AndChangeColor();
            }
        }
    }
}
