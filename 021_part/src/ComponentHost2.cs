using System.ComponentModel;
using System.Windows.Forms;

  /// <summary> 
  /// Wizard page that hosts a components container. 
  /// </summary>
  public class ComponentHost2 : WizardPage2
  {
    /// <summary>
    /// Created in InitializeComponent and disposed with the page; stays null until construction
    /// runs.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Default constructor 
    /// </summary>
    public ComponentHost2()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Standard dispose function   
    /// </summary>
    /// <param name="disposing"></param>
    protected override  void Dispose(bool disposing)
    {
      // Only the managed container is released here, and only when disposing; the base page then
      // disposes itself.
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Instantiate controls
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      
    }
  }
