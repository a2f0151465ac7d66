/*
 * Base control for wizard pages. It keeps five handler lists, for activation, next, back,
 * finishing and cancelling. Paired Add and Remove methods change the lists, and the virtual On
 * methods raise them with the caller's event arguments. Subclasses reach the hosting wizard
 * through GetWizard, and use ApplyStep to set its page buttons.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

[DefaultEvent("SetActive")]
public class WizardPage : UserControl
{
    /// <summary>
    /// Each handler field changes only through ChangeSubscription and is raised by its matching On
    /// method.
    /// </summary>
    private CancelEventHandler setActiveHandlers;

    private ValueChangedHandler nextHandlers;

    private ValueChangedHandler backHandlers;

    private CancelEventHandler finishingHandlers;

    private CancelEventHandler cancellingHandlers;

    private IContainer components = null;

    public WizardPage()
    {
        InitializeComponent();
    }

    public void AddSetActive(CancelEventHandler handler)
    {
        ChangeSubscription(ref setActiveHandlers, handler, true);
    }

    public void RemoveSetActive(CancelEventHandler handler)
    {
        ChangeSubscription(ref setActiveHandlers, handler, false);
    }

    public void AddNext(ValueChangedHandler handler)
    {
        ChangeSubscription(ref nextHandlers, handler, true);
    }

    public void RemoveNext(ValueChangedHandler handler)
    {
        ChangeSubscription(ref nextHandlers, handler, false);
    }

    public void AddBack(ValueChangedHandler handler)
    {
        ChangeSubscription(ref backHandlers, handler, true);
    }

    public void RemoveBack(ValueChangedHandler handler)
    {
        ChangeSubscription(ref backHandlers, handler, false);
    }

    public void AddFinishing(CancelEventHandler handler)
    {
        ChangeSubscription(ref finishingHandlers, handler, true);
    }

    public void RemoveFinishing(CancelEventHandler handler)
    {
        ChangeSubscription(ref finishingHandlers, handler, false);
    }

    public void AddCancelling(CancelEventHandler handler)
    {
        ChangeSubscription(ref cancellingHandlers, handler, true);
    }

    public void RemoveCancelling(CancelEventHandler handler)
    {
        ChangeSubscription(ref cancellingHandlers, handler, false);
    }

    /// <summary>
    /// Handlers get the caller's argument object, so a Cancel set by a handler is visible to the
    /// caller after this returns; with no subscribers, nothing happens.
    /// </summary>
    public virtual void OnSetActive(CancelEventArgs e)
    {
        if (setActiveHandlers != null)
        {
            setActiveHandlers(this, e);
        }
    }

    public virtual void OnNext(CancelWithMessageEventArgs e)
    {
        if (nextHandlers != null)
        {
            nextHandlers(this, e);
        }
    }

    public virtual void OnBack(CancelWithMessageEventArgs e)
    {
        if (backHandlers != null)
        {
            backHandlers(this, e);
        }
    }

    public virtual void OnFinishing(CancelEventArgs e)
    {
        if (finishingHandlers != null)
        {
            finishingHandlers(this, e);
        }
    }

    public virtual void OnCancelling(CancelEventArgs e)
    {
        if (cancellingHandlers != null)
        {
            cancellingHandlers(this, e);
        }
    }

    /// <summary>
    /// A page hosted in a form of another type throws InvalidCastException here. A page not yet on
    /// a form gets null, which makes ApplyStep throw.
    /// </summary>
    protected ADCR.RestoreWizard.Wizard GetWizard()
    {
        return (ADCR.RestoreWizard.Wizard)this.ParentForm;
    }

    protected void ApplyStep(PageButtons buttons)
    {
        GetWizard().ApplyPageButtons(buttons);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        this.AutoScaleMode = AutoScaleMode.Font;
    }

    private static void ChangeSubscription<THandler>(ref THandler field, THandler handler, bool add) where THandler : class
    {
        // Compare-exchange retry loop: the list is rebuilt from a snapshot and published only if
        // no other thread changed the field meanwhile. Removing the last handler stores null.
        THandler current = field;
        THandler previous;
        do
        {
            previous = current;
            Delegate changed = add
                ? Delegate.Combine(previous as Delegate, handler as Delegate)
                : Delegate.Remove(previous as Delegate, handler as Delegate);
            current = Interlocked.CompareExchange(ref field, changed as THandler, previous);
        } while (!ReferenceEquals(current, previous));
    }
}
