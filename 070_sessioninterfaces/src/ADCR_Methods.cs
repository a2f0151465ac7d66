using System.Data.SqlClient;

namespace sessioninterfaces
{
  /// <summary>
  /// Holds a process-wide flag shared by every caller, with no locking around it.
  /// </summary>
  public class ADCR_Methods
    {
   
        /// <summary>
        /// Starts false and is never reset in this class, so once set it stays set.
        /// </summary>
        public static bool AllreadyWasCheckedAudit = false;
    }
}
