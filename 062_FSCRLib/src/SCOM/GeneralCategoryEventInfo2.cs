using System;

namespace FSCRLib.SCOM
{
    /// <summary>
    /// Class is used to pass info about a event to SCOM Management group
    /// </summary>

    [Serializable]
    public class GeneralCategoryEventInfo2 : SCOMLib.GeneralCategoryEventInfo
    {
        /// <summary>
        /// Adds the receive time to the base SCOM event info; the class stays [Serializable] so
        /// instances can be passed on.
        /// </summary>
        public DateTime TimeReceived { get; set; }
    }
}
