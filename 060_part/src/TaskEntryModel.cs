using System;
using System.Windows.Forms;
using PrivaLio.PathValidator;

using sessioninterfaces.ComputerCollectionTypes;

using FSCRLib;
// AddEdit dialog class used to Add, Edit or Share windows server entries.
#pragma warning disable CS8625
public sealed class TaskEntryModel : IDisposable
{
    private TaskInfo.Version2.CTaskInfo m_taskInfo;
    private string m_uncPath = string.Empty; // unc path to the windows server to report on.
    private bool m_skipNetAppSettings = false;
    private NetAppSettings m_netAppSettings = new NetAppSettings();
    // Server settings to report
    private TaskInfo.ServerType m_serverType = TaskInfo.ServerType.Share;
    private TaskInfo.ReportOptions m_options = TaskInfo.ReportOptions.Security;
    private DialogMode m_dialogMode = DialogMode.AddMode;
    private TaskInfo.BaseEntry m_myServerEntry = new TaskInfo.WindowsEntry();

    #region Constructors

    /// <summary>        
    /// Constructs a default windows server dialog object.
    /// </summary>
    /// <param name="taskInfo">The current tasks.xml information object.</param>
    public TaskEntryModel(TaskInfo.Version2.CTaskInfo taskInfo)
    {
        m_taskInfo = taskInfo;
    }
    
    
    #endregion

    /// <summary>
    /// Returns the unc path to the server to report on.
    /// </summary>		
    public string GetUncPath()
    {
        return this.m_uncPath;
    }

    /// <summary>
    /// Sets the unc path to the server to report on.
    /// </summary>		
    public void SetUncPath(string value)
    {
        m_uncPath = value;
    }

    /// <summary>
    /// Indicates whether the dialog has been locked.
    /// </summary>		
    public bool GetIsLocked()
    {
        return m_skipNetAppSettings;
    }

    /// <summary>
    /// Sets whether the dialog has been locked.
    /// </summary>		
    public void SetIsLocked(bool value)
    {
        m_skipNetAppSettings = value;
    }
   
    /// <summary>
    /// Retrieves the netapp settings object.
    /// </summary>
    public NetAppSettings GetNetAppSettings()
    { 
        return this.m_netAppSettings;
    }

    /// <summary>
    /// Sets the netapp settings object.
    /// </summary>
    public void SetNetAppSettings(NetAppSettings value)
    {
        this.m_netAppSettings = value;
    }
    
    
    /// <summary>        
    /// Server type from the ServerType enum.
    /// </summary>
    public TaskInfo.ServerType GetServerType()
    {
        return this.m_serverType;
    }

    /// <summary>        
    /// Sets the server type.
    /// </summary>
    public void SetServerType(TaskInfo.ServerType value)
    {
        this.m_serverType = value;
    }

    /// <summary>        
    /// Retrieves the report options of the windows server being edited.
    /// </summary>
    public TaskInfo.ReportOptions GetReportOptions()
    {
        return this.m_options;
    }

    /// <summary>        
    /// Sets the report options of the windows server being edited.
    /// </summary>
    public void SetReportOptions(TaskInfo.ReportOptions value)
    {
        this.m_options = value;
    }

    /// <summary>
    /// Retrieves the dialog mode if editing a window server entry.
    /// </summary>
    public DialogMode GetDialogMode()
    { 
        return this.m_dialogMode;
    }

    /// <summary>
    /// Sets the dialog mode.
    /// </summary>
    public void SetDialogMode(DialogMode value)
    {
        this.m_dialogMode = value;
    }
   
    /// <summary>
    /// Member reference to the entry being edited.
    /// </summary>
    public TaskInfo.BaseEntry GetEntry()
    {
        return this.m_myServerEntry;
    }

    /// <summary>
    /// Sets the entry being edited.
    /// </summary>
    public void SetEntry(TaskInfo.BaseEntry value)
    {
        this.m_myServerEntry = value;
    }

    /// <summary>
    /// Validate that the path format is a valid local path or unc path.
    /// </summary>    
    /// <param name="uncPath">The path to validate.</param>
    /// <param name="displayErrors">Show pop up error messages.</param>
    /// <returns>A dialog result based on the validation.</returns>
    public DialogResult TryAcceptPath(string uncPath, bool displayErrors)
    {
        // Starts as OK so that a path which passes the checks lets the form close through the
        // caller's DialogResult assignment.
        DialogResult dRes = DialogResult.OK;

        // Check to ensure the unc path passed in is not empty.	
        bool bValid = CheckWindowsServerDialogCheck(uncPath);
        if (bValid == true)
        {
            this.m_uncPath = uncPath; // Save the unc path.
        }
        else
        {
            // The warning is shown on every failed check whatever displayErrors says, and it uses
            // the same text for an empty path, missing storage-device settings and no report
            // options.
            RtlMessageBox.Show
            (
                null,
                BrowseTexts.InvalidUncPathMessage(),
                FSCRLib.Properties.Resources36.STR_LORVERA_FSCR,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1,
                0
            );
            
            // None keeps a modal form open when assigned to its DialogResult, so the user can
            // correct the input and press OK again.
            dRes = DialogResult.None;// invalid so the form does not close.
        }
        return dRes;
    }

    /// <summary>
    /// Does several checks to ensure a valid server path.
    /// </summary>
    /// <returns>
    /// false(fail) or true(pass) 
    /// </returns>
    private bool CheckWindowsServerDialogCheck(string path)
    {
        bool bRet = false;
      
        // A path made of nothing but a trailing slash counts as empty once the slash is stripped.
        // Null is treated the same as empty.
        if (string.IsNullOrEmpty(Funcs.RemoveTrailingSlash(path)))
        {
           return bRet;//If the unc path string is empty the return false.		
        }
       
        // Only the Windows server type needs the settings dialog to have been confirmed with OK.
        // Share and NetApp entries skip this check.
        if (GetServerType() == TaskInfo.ServerType.Windows && m_netAppSettings.Result != DialogResult.OK)
        {
            return bRet;// The OK button on the netapp settings dialog was not pressed so return false.
        }
        
        // Report options are flags, so None means every bit has been cleared by the checkbox
        // handlers.
        if (m_options == TaskInfo.ReportOptions.None)
        {
            return bRet;// No report options are selected so return false.
        }
        return true; // To indicate that an OK button press is good.		
    }

    public static bool ShowFullVersionDialogIfNeeded(bool IsFullVersion, IWin32Window owner)
    {

        // The non-short-circuit & evaluates both operands. The result is true only in a trial
        // edition when the caller is turning a full-version feature on. Turning a feature off is
        // never blocked.
        if ( (Globals.Edition == EditionType.Trial) & IsFullVersion)
        {
            using (FullVersionFeatures dlg = new FullVersionFeatures())
                dlg.ShowDialog(owner);
            // True tells the caller to revert the control it just changed and to lock the dialog.
            return true;
        }
        return false;
    }

    public void ChangeServerType(TaskInfo.ServerType sType)
    {
        this.SetServerType(sType);
    }

    /// <summary>
    /// Loads an existing server entry to be edited.
    /// </summary>
    public void LoadEntryState()
    {
        // Assumes UncPathList has at least one element for these source kinds. An empty list
        // throws here.
        if ((m_myServerEntry.ObjectSource is ComputerNameSource) == true || (m_myServerEntry.ObjectSource is WindowsFileShareSource) == true)
        {
            m_uncPath = m_myServerEntry.UncPathList[0];
            // For Windows-style sources, the task-wide options replace whatever options the dialog
            // already holds.
            m_options = m_taskInfo.ReportOptions;
        }//End if the entry being edited was a windows server.

        if (m_myServerEntry is TaskInfo.NetAppEntry)
        {
            // The storage-device settings are filled only from a NetApp entry. Other entries keep
            // the default settings object.
            m_netAppSettings.LoadConfig((TaskInfo.NetAppEntry)m_myServerEntry);
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// The settings object is owned by this model and is disposed with it. An object passed to
    /// SetNetAppSettings is disposed here as well.
    /// </summary>
    protected void DisposeCore(bool disposing)
    {
        if (disposing == true)
        {	         
            m_netAppSettings.Dispose();
        }

    }
    #endregion

}
