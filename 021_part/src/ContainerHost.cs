/// <summary>
/// Restore-wizard page that hosts a components container: ComponentHost2's twin over WizardPage.
/// </summary>
public class ContainerHost : WizardPage
{
    private System.ComponentModel.IContainer components = null;

    public ContainerHost()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
    }
}
