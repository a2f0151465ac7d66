/*
 * Shows a wizard's four navigation buttons (previous, next, finish, cancel) in a right-to-left
 * flow panel. Callers pick a button by NavButtonType to change its enabled state, visibility, text
 * or focus, or to fetch it. Clicks are not handled here but forwarded to the containing form, so
 * the panel must sit on a WizardSheet before any button is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PrivaLio.WizardFramework;

internal sealed class WizardNavPanel : FlowLayoutPanel
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Button cancelButton;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Button finishButton;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Button nextButton;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Button previousButton;

	public WizardNavPanel()
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
	}

	/// <summary>
	/// Like the other setters, an enum value outside the four cases is silently ignored.
	/// </summary>
	public void SetNavButtonEnabled(NavButtonType buttonType, bool enabled)
	{
		switch (buttonType)
		{
		case NavButtonType.Previous:
			previousButton.Enabled = enabled;
			break;
		case NavButtonType.Next:
			nextButton.Enabled = enabled;
			break;
		case NavButtonType.Finish:
			finishButton.Enabled = enabled;
			break;
		case NavButtonType.Cancel:
			cancelButton.Enabled = enabled;
			break;
		}
	}

	public void SetNavButtonVisible(NavButtonType buttonType, bool visible)
	{
		switch (buttonType)
		{
		case NavButtonType.Previous:
			previousButton.Visible = visible;
			break;
		case NavButtonType.Next:
			nextButton.Visible = visible;
			break;
		case NavButtonType.Finish:
			finishButton.Visible = visible;
			break;
		case NavButtonType.Cancel:
			cancelButton.Visible = visible;
			break;
		}
	}

	public void FocusNavButton(NavButtonType buttonType)
	{
		switch (buttonType)
		{
		case NavButtonType.Previous:
			previousButton.Focus();
			break;
		case NavButtonType.Next:
			nextButton.Focus();
			break;
		case NavButtonType.Finish:
			finishButton.Focus();
			break;
		case NavButtonType.Cancel:
			cancelButton.Focus();
			break;
		}
	}

	/// <summary>
	/// Unlike the setters, an unmatched value does not fall through: it returns the next button.
	/// </summary>
	public Button GetNavButton(NavButtonType buttonType)
	{
		switch (buttonType)
		{
		case NavButtonType.Previous:
			return previousButton;
		case NavButtonType.Next:
			return nextButton;
		case NavButtonType.Finish:
			return finishButton;
		case NavButtonType.Cancel:
			return cancelButton;
		default:
			return nextButton;
		}
	}

	/// <summary>
	/// Cancel is added first, and because the flow runs right to left it sits at the right edge;
	/// left to right the row reads previous, next, finish, cancel.
	/// </summary>
	private void InitializeComponent()
	{
		this.previousButton = new Button();
		this.nextButton = new Button();
		this.finishButton = new Button();
		this.cancelButton = new Button();
		base.SuspendLayout();
		this.previousButton.AutoSize = true;
		this.previousButton.Dock = DockStyle.Right;
		this.previousButton.Location = new System.Drawing.Point(35, 35);
		this.previousButton.Margin = new Padding(0);
		this.previousButton.Name = StringLookup.hg(284531222);
		this.previousButton.Size = new System.Drawing.Size(75, 23);
		this.previousButton.TabIndex = 0;
		this.previousButton.Text = ButtonLabels.ug();
		this.previousButton.Click += OnPreviousButtonClick;
		this.nextButton.AutoSize = true;
		this.nextButton.Dock = DockStyle.Right;
		this.nextButton.Location = new System.Drawing.Point(113, 35);
		this.nextButton.Margin = new Padding(3, 0, 0, 0);
		this.nextButton.Name = StringLookup.hg(284531203);
		this.nextButton.Size = new System.Drawing.Size(75, 23);
		this.nextButton.TabIndex = 1;
		this.nextButton.Text = ButtonLabels.uf();
		this.nextButton.Click += OnNextButtonClick;
		this.finishButton.AutoSize = true;
		this.finishButton.Dock = DockStyle.Right;
		this.finishButton.Location = new System.Drawing.Point(31, 12);
		this.finishButton.Margin = new Padding(7, 0, 0, 0);
		this.finishButton.Name = StringLookup.hg(284531696);
		this.finishButton.Size = new System.Drawing.Size(75, 23);
		this.finishButton.TabIndex = 2;
		this.finishButton.Text = ButtonLabels.ue();
		this.finishButton.Click += OnFinishButtonClick;
		this.cancelButton.AutoSize = true;
		this.cancelButton.Dock = DockStyle.Right;
		this.cancelButton.Location = new System.Drawing.Point(113, 12);
		this.cancelButton.Margin = new Padding(7, 0, 0, 0);
		this.cancelButton.Name = StringLookup.hg(284531683);
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 3;
		this.cancelButton.Text = ButtonLabels.ud();
		this.cancelButton.Click += OnCancelButtonClick;
		base.AutoSize = true;
		base.Controls.Add(this.cancelButton);
		base.Controls.Add(this.finishButton);
		base.Controls.Add(this.nextButton);
		base.Controls.Add(this.previousButton);
		base.FlowDirection = FlowDirection.RightToLeft;
		base.Margin = new Padding(0);
		base.Padding = new Padding(0, 12, 12, 9);
		base.Size = new System.Drawing.Size(200, 47);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Each click handler passes the original sender and event args through unchanged.
	/// </summary>
	private void OnCancelButtonClick(object sender, EventArgs e)
	{
		GetWizardSheet().OnCancelClicked(sender, e);
	}

	private void OnFinishButtonClick(object sender, EventArgs e)
	{
		GetWizardSheet().OnFinishClicked(sender, e);
	}

	private void OnNextButtonClick(object sender, EventArgs e)
	{
		GetWizardSheet().OnNextClicked(sender, e);
	}

	private void OnPreviousButtonClick(object sender, EventArgs e)
	{
		GetWizardSheet().OnPreviousClicked(sender, e);
	}

	/// <summary>
	/// The regular font is reapplied to all four buttons before the base class raises the event.
	/// </summary>
	protected override void OnSystemColorsChanged(EventArgs e)
	{
		ControlFonts.ApplyRegularFont(this.previousButton);
		ControlFonts.ApplyRegularFont(this.nextButton);
		ControlFonts.ApplyRegularFont(this.finishButton);
		ControlFonts.ApplyRegularFont(this.cancelButton);
		base.OnSystemColorsChanged(e);
	}

	public void SetNavButtonText(NavButtonType buttonType, string text)
	{
		switch (buttonType)
		{
		case NavButtonType.Previous:
			previousButton.Text = text;
			break;
		case NavButtonType.Next:
			nextButton.Text = text;
			break;
		case NavButtonType.Finish:
			finishButton.Text = text;
			break;
		case NavButtonType.Cancel:
			cancelButton.Text = text;
			break;
		}
	}

	/// <summary>
	/// FindForm yields null when the panel is on no form, and the handler's call then throws; a
	/// form of another type makes the cast throw.
	/// </summary>
	private WizardSheet GetWizardSheet()
	{
		return (WizardSheet)base.FindForm();
	}
}
