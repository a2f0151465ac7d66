/*
 * A license-warning banner whose visibility follows one process-wide Enforce flag. Setting Enforce
 * raises a private static EnforceChanged event, and each instance subscribes its OnEnforceChanged
 * in the constructor, so all live banners show or hide together. Clicking the banner's link raises
 * the static LinkClick event. Its sender is taken from SnapinForms for the parent host, or from
 * the shared ClickSender otherwise. Both static events add and remove handlers with lock-free
 * compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace sessioninterfaces
{
    public class LicenseEnforcementUserControl : UserControl
    {
        /// <summary>
        /// This is the fallback sender passed to LinkClick handlers when the parent is not an
        /// EllavanUserControl registered in SnapinForms.
        /// </summary>
        public static object ClickSender;
        private static bool _enforce = false;
        private static EventHandler _EnforceChangedHandler;
        private static EventHandler _LinkClickedHandler;
        private static object _SyncRoot = new object();
        /// <summary>
        /// Keyed by host control. EllavanUserControl.LicenseClickSender writes the entries, and
        /// OnLinkClicked reads them.
        /// </summary>
        public static Dictionary<EllavanUserControl, object> SnapinForms = new Dictionary<EllavanUserControl, object>();

        private System.ComponentModel.IContainer components;
        private BlinkingLabel _blinkingLabel;

        public LicenseEnforcementUserControl()
        {
            InitializeComponent();
            // The current Enforce state is applied before subscribing, so a banner created after
            // Enforce was set starts with the right visibility.
            OnEnforceChanged(null, EventArgs.Empty);
            EnforceChanged += OnEnforceChanged;
            _blinkingLabel.LinkClicked += OnLinkClicked;
        }

        public static event EventHandler LinkClick
        {
            add
            {
                // The loop reads the current delegate, combines it with the new handler and swaps
                // the result in only if the field is unchanged. If another thread replaced the
                // delegate in between, it retries with the newer value.
                EventHandler handler = _LinkClickedHandler;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _LinkClickedHandler, value2, comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                EventHandler handler = _LinkClickedHandler;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _LinkClickedHandler, value2, comparand);
                }
                while (handler != comparand);
            }
        }

        public static bool Enforce
        {
            get
            {
                return _enforce;
            }
            set
            {
                // Handlers run synchronously inside the lock on the setter's thread, so a
                // concurrent Enforce set waits until every handler for the first set has finished.
                lock (_SyncRoot)
                {
                    _enforce = value;
                    if (_EnforceChangedHandler != null)
                    {
                        _EnforceChangedHandler(null, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Because this member uses new, it applies only through a LicenseEnforcementUserControl
        /// reference; a Control reference uses the base Enabled. The getter reports Visible. The
        /// setter disregards its value and re-applies Enforce.
        /// </summary>
        new public bool Enabled
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = Enforce;
            }
        }

        private static event EventHandler EnforceChanged
        {
            add
            {
                EventHandler handler = _EnforceChangedHandler;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _EnforceChangedHandler, value2, comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                EventHandler handler = _EnforceChangedHandler;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _EnforceChangedHandler, value2, comparand);
                }
                while (handler != comparand);
            }
        }

        private void OnEnforceChanged(object sender, EventArgs e)
        {
            // The Enforce setter calls this for every subscribed instance.
            Visible = _enforce;
        }

        /// <summary>
        /// Prefers the sender registered for the parent EllavanUserControl so each host gets its
        /// own object; other parents get the shared ClickSender.
        /// </summary>
        private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            object clickSender;
            EllavanUserControl parentControl = Parent as EllavanUserControl;
            if (parentControl != null && SnapinForms.ContainsKey(parentControl))
            {
                clickSender = SnapinForms[parentControl];
            }
            else
            {
                clickSender = ClickSender;
            }

            // The label's click arguments are passed through unchanged, and with no subscribers a
            // click does nothing.
            if (_LinkClickedHandler != null)
            {
                _LinkClickedHandler(clickSender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._blinkingLabel = new BlinkingLabel();
            this.SuspendLayout();
            this._blinkingLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 0x66, 0xcc);
            this._blinkingLabel.AutoSize = true;
            this._blinkingLabel.BackColor = System.Drawing.Color.LightPink;
            this._blinkingLabel.BlinkColor = System.Drawing.SystemColors.Window;
            this._blinkingLabel.BlinkColorAlt = System.Drawing.Color.LightPink;
            this._blinkingLabel.Font = new System.Drawing.Font("Verdana", 9F);
            this._blinkingLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._blinkingLabel.Interval = 700;
            this._blinkingLabel.LinkArea = new LinkArea(0x37, 4);
            this._blinkingLabel.LinkColor = System.Drawing.Color.FromArgb(0, 0x66, 0xcc);
            this._blinkingLabel.Location = new System.Drawing.Point(6, 0);
            this._blinkingLabel.Name = "_blinkingLabel";
            this._blinkingLabel.Size = new System.Drawing.Size(0x19f, 0x15);
            this._blinkingLabel.TabIndex = 0x77;
            this._blinkingLabel.TabStop = true;
            this._blinkingLabel.Text = "Some features have been turned off. Press here to manage your license subscription.";
            this._blinkingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._blinkingLabel.UseCompatibleTextRendering = true;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            base.Controls.Add(this._blinkingLabel);
            base.Name = "LicenseUserControl";
            base.Size = new System.Drawing.Size(0x1a8, 0x15);
            this.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
