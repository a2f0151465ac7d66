using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.WizardFramework
{
    /// <summary>
    /// Wizard Page base class.
    /// </summary>
    public class WizardPage : UserControl
    {
        /// <summary>
        /// Set to a new GUID in InitializeComponent, so every page starts with a unique Id even
        /// though the constructors first set it to empty.
        /// </summary>
        private string _id;
        private string _headline;
        private Bitmap _pageLogo;
        /// <summary>
        /// Stays null when the page is built with the parameterless constructor. Headline copes
        /// with that, but Activate does not check for it.
        /// </summary>
        private WizardSheet _wizardSheet;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public WizardPage() : base()
        {
            _id = string.Empty;
            _headline = string.Empty;
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that takes a reference to the base WizardSheet
        /// </summary>
        /// <param name="wizard">A reference to the base WizardSheet</param>
        public WizardPage(WizardSheet wizard)
        {
            _id = string.Empty;
            _headline = string.Empty;
            // The argument is passed as the exception message, not as the parameter name.
            if (wizard == null)
            {
                throw new ArgumentNullException("Wizard is null.");
            }
            _wizardSheet = wizard;

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the internal state
        /// </summary>
        private void InitializeComponent()
        {
            InitializeComponent2();
            _id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets/Sets the Id (primarily needed for Help)
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Headline
        {
            get { return _headline; }
            set
            {
                _headline = value;

                // -- Update the Headline if this page is the active Page
                if (Wizard != null)
                {
                    // The page compares by reference, so only the page object the sheet currently
                    // shows pushes its headline to the banner. Other pages only store the text
                    // until they are shown.
                    if (Wizard.ActivePage == this)
                    {
                        Wizard.SetHeadlineText(_headline);
                    }
                }
            }
        }

        public Bitmap Logo
        {
            get { return _pageLogo; }
            set { _pageLogo = value; }
        }

        protected WizardSheet Wizard
        {
            get { return _wizardSheet; }
        }

        /// <summary>
        /// Activates this wizard page
        /// </summary>
        /// <returns>true, if the page activated succesfully, false if not.</returns>
        public bool Activate()
        {
            // The sheet shows the page before the OnActivated hook runs, so an override already
            // sees the page as visible. The result is always true.
            Wizard.ShowPage(this);
            OnActivated();
            return true;
        }

        /// <summary>
        /// These Execute methods let the sheet reach the virtual hooks. Each hook returns false to
        /// stop the move or the cancel.
        /// </summary>
        internal bool ExecuteNext()
        {
            return OnNext();
        }
        internal bool ExecuteFinish()
        {
            return OnFinish();
        }
        internal bool ExecutePrevious()
        {
            return OnPrevious();
        }
        internal bool ExecuteCancel()
        {
            return OnCancel();
        }

        //	--	Virtual Methods --
        public virtual bool OnPrevious()
        {
            return true; // Allow switch to previous page
        }
        public virtual bool OnNext()
        {
            return true; // Allow switch to next page
        }
        public virtual bool OnFinish()
        {
            return true; // Allow switch to finish
        }
        public virtual bool OnCancel()
        {
            return true; // Allow cancel
        }
        public virtual void OnActivated()
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent2()
        {
            this.SuspendLayout();
            // 
            // WizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WizardPage";
            this.Size = new System.Drawing.Size(500, 304);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
