/*
 * Plain data holder whose public fields start as empty strings, false, -1, the local construction
 * time and a fresh OSInfo, for callers to fill in.
 */
namespace EventManager
{
   public class CollectReportEx
   {
      public bool m_bLastEventFound;
      /// <summary>
      /// Starts at -1, so it differs from zero until a caller sets it.
      /// </summary>
      public int m_iErrorCode = -1;
      public string m_strErrorText = string.Empty;
      public string m_strEventFileName = string.Empty;
      public string m_strEventLog = string.Empty;
      public string m_strServer = string.Empty;
      public string m_strWarning = string.Empty;
      public System.DateTime m_tm = System.DateTime.Now;

      public OSInfo m_osInfo = new OSInfo();
   }
}
