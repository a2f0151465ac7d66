namespace SCMLib.EventAnalysis.Events
{
    /// <summary>
    /// Order gives the implicit values 0 to 3; inserting a member shifts the rest.
    /// </summary>
    public enum WinLog
    {
        Unknown,  //(other,win xp)
        W2K,      //Windows 2000
        W2K3,     //Windows 2003, vista, windows 7
        W2K8,      //Windows 2008
    }

}
