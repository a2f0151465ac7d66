/*
 * Base user control for wizard pages. It keeps five handler lists behind Add and Remove methods
 * and raises them through virtual On methods, which do nothing when no handler is attached. It
 * also passes page states to the parent WizardForm's button update. NavigateTo only works when the
 * page is hosted on a WizardForm.
 */
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Базовый класс для диалогов мастера
/// </summary>
[DefaultEvent("SetActive")]
public class WizardPage2 : UserControl
{
	#region Events
	
	/// <summary>
	/// Back and next use SelectionChangedHandler and receive TextCancelEventArgs from OnBack and
	/// OnNext; the other three receive plain CancelEventArgs.
	/// </summary>
	private CancelEventHandler setActive;
	private SelectionChangedHandler back;
	private SelectionChangedHandler next;
	private CancelEventHandler cancel;
	private CancelEventHandler help;

	#endregion

	#region Fields

	private System.ComponentModel.IContainer components = null;

	#endregion

	#region .ctor

	public WizardPage2()
		: base()
	{
		// Этот вызов необходим для конструктора форм Windows Forms.
		InitializeComponent();
	}

	#endregion

	#region Event Accessors

	public void AddSetActive(CancelEventHandler handler)
	{
		setActive += handler;
	}

	public void RemoveSetActive(CancelEventHandler handler)
	{
		setActive -= handler;
	}

	public void AddBack(SelectionChangedHandler handler)
	{
		back += handler;
	}

	public void RemoveBack(SelectionChangedHandler handler)
	{
		back -= handler;
	}

	public void AddNext(SelectionChangedHandler handler)
	{
		next += handler;
	}

	public void RemoveNext(SelectionChangedHandler handler)
	{
		next -= handler;
	}

	public void AddCancel(CancelEventHandler handler)
	{
		cancel += handler;
	}

	public void RemoveCancel(CancelEventHandler handler)
	{
		cancel -= handler;
	}

	public void AddHelp(CancelEventHandler handler)
	{
		help += handler;
	}

	public void RemoveHelp(CancelEventHandler handler)
	{
		help -= handler;
	}

	#endregion
	
	#region Events Invokes

	/// <summary>
	/// Handlers get the caller's args object, so after this returns the caller can read whatever
	/// Cancel value a handler set.
	/// </summary>
	public virtual void OnSetActive(CancelEventArgs args)
	{
		if (setActive != null)
			setActive(this, args);
	}

	public virtual void OnBack(TextCancelEventArgs args)
	{
		if (back != null)
			back(this, args);
	}

	public virtual void OnNext(TextCancelEventArgs args)
	{
		if (next != null)
			next(this, args);
	}

	public virtual void OnCancel(CancelEventArgs args)
	{
		if (cancel != null)
			cancel(this, args);
	}

	public virtual void OnHelp(CancelEventArgs args)
	{
		if (help != null)
			help(this, args);
	}

	#endregion

	#region Private Methods

	protected WizardForm GetParentWizard()
	{
		// If the hosting form is not a WizardForm, the cast throws; if there is no hosting form,
		// the result is null.
		WizardForm __parentForm = (WizardForm)this.ParentForm;
		return __parentForm;
	}

	protected void NavigateTo(PageState _value)
	{
		WizardForm parentForm = GetParentWizard();
		parentForm.UpdateButtons(_value);
	}
	#endregion

	#region Overrides

	/// <summary>
	/// The designer container is disposed only on explicit disposal, not when called from the
	/// finalizer path with disposing false.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion

	#region Component Designer generated code

	/// <summary>
	/// Обязательный метод для поддержки конструктора - не изменяйте
	/// содержимое данного метода при помощи редактора кода.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	}

	#endregion
}
