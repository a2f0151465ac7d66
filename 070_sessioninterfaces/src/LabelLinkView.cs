using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces
{
    /// <summary>
    /// A LinkLabel whose hover cursor can follow the default link behavior,
    /// behave like a plain label, or use a custom cursor.
    /// </summary>
	public class LabelLinkView : System.Windows.Forms.LinkLabel
	{
        #region Public Enumerations
        /// <summary>
        /// Possible behaviors for hover styles of the control.
        /// </summary>
        public enum LabelHoverStyle
        {
            /// <summary>
            /// Use default LinkLabel display behaviors.
            /// </summary>
            Default,
            /// <summary>
            /// Change the LinkLabel to use label-like display behaviors.
            /// </summary>
            LabelStyle,
            /// <summary>
            /// Used a custom-specified LinkLabel display behavior.
            /// </summary>
            Custom
        }
        #endregion Public Enumerations

        #region Private Fields

        private Cursor overrideCursor = null;
        /// <summary>
        /// Defaults to LabelStyle, so a new control does not show the usual link hand cursor.
        /// </summary>
        private LabelHoverStyle style = LabelHoverStyle.LabelStyle;

		private System.ComponentModel.IContainer components = null;

        #endregion Private Fields

        #region Initialization
        /// <summary>
        /// The constructor.
        /// </summary>
		public LabelLinkView() : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Overridden Handling
        /// <summary>
        /// LinkLabel sets its hand cursor during base mouse move, so the override is reapplied
        /// afterwards on each move. In Custom mode with no HoverCursor, a null override is applied.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (style != LabelHoverStyle.Default)
                OverrideCursor = overrideCursor;
        }

        /// <summary>
        /// In LabelStyle mode, captures whatever cursor is current on entry and keeps it while
        /// hovering. This replaces any HoverCursor value.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (style == LabelHoverStyle.LabelStyle)
                overrideCursor = Cursor.Current;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the <see cref="LabelHoverStyle"/> of the
        /// <see cref="LabelLinkView"/> control.
        /// </summary>
        public LabelHoverStyle Style
        {
            get { return this.style; }
            set { this.style = value; }
        }

        /// <summary>
        /// Gets or sets the override cursor for the
        /// <see cref="LabelLinkView"/>.
        /// </summary>
        public Cursor HoverCursor
        {
            get { return this.overrideCursor; }
            set { this.overrideCursor = value; }
        }
        #endregion Public Properties
        
        #region Component Designer generated code
        #region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }
        #endregion
		
        #region !InitializeComponent
        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion
	}
}
