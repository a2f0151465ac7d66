/*
 * Implements IWaitProgress on top of a WaitProgressBarForm. Title, StatusText and Owner are plain
 * stored values. Show builds the form from the title and status text the first time it runs, then
 * shows it modally over Owner. Hide closes it, and IsVisible reports the form's own Visible flag.
 * Show returns only after the form has been closed.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PrivaLio.BackgroundWork
{
    public class WaitProgressDialog : IWaitProgress
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WaitProgressBarForm m_AbortProgressForm;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Title = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_StatusText = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IWin32Window m_Owner;

        public WaitProgressDialog()
        {
        }

        public string Title
        {
            get
            {
                return this.m_Title;
            }
            set
            {
                this.m_Title = value;
            }
        }

        public string StatusText
        {
            get
            {
                return this.m_StatusText;
            }
            set
            {
                this.m_StatusText = value;
            }
        }

        public IWin32Window Owner
        {
            get
            {
                return this.m_Owner;
            }
            set
            {
                this.m_Owner = value;
            }
        }

        public void Show()
        {
            // The form is created only once and reused by later Show calls. Title or StatusText
            // changed after the first Show therefore never reach the form.
            if (this.WaitProgressForm == null)
                this.CreateDialog(this.Title, this.StatusText);
            this.ShowDialog(this.Owner);
        }

        /// <summary>
        /// Calling Hide before any Show finds no form and throws ArgumentException through
        /// CheckFormIsExist.
        /// </summary>
        public void Hide()
        {
            this.CloseDialog();
        }

        public bool IsVisible
        {
            get
            {
                // Returns false before the first Show, because no form exists yet.
                if (this.WaitProgressForm != null)
                    return this.WaitProgressForm.Visible;
                return false;
            }
        }

        private WaitProgressBarForm WaitProgressForm
        {
            get
            {
                return this.m_AbortProgressForm;
            }
            set
            {
                this.m_AbortProgressForm = value;
            }
        }

        private void CreateDialog(string title, string statusText)
        {
            this.WaitProgressForm = new WaitProgressBarForm();
            this.WaitProgressForm.Text = title;
            this.WaitProgressForm.DescriptionText = statusText;
        }

        /// <summary>
        /// Guards ShowDialog and CloseDialog. A null form means Show has never run.
        /// </summary>
        private void CheckFormIsExist()
        {
            if (this.WaitProgressForm == null)
                throw new ArgumentException();
        }

        private void ShowDialog(IWin32Window owner)
        {
            this.CheckFormIsExist();
            // Modal: this call does not return until the form is closed.
            this.WaitProgressForm.ShowDialog(owner);
        }

        private void CloseDialog()
        {
            this.CheckFormIsExist();
            this.WaitProgressForm.Close();
        }
    }
}
