// ReSharper disable once CheckNamespace
namespace SCMLib.LogManagement
{
	/// <summary>
    /// Contains the EventIDs for event logging for SCMLib.
	/// </summary>
    public enum EventId
	{
		#region Event IDs


		/// <summary>
		/// Each member has an explicit value, so reordering members is harmless but changing a
		/// number changes the ID the member stands for. The Late group spans 1015 to 1018 out of
		/// declared order.
		/// </summary>
		LateInfoNoDataLoss = 1018,
		LateWarningNoDataLoss = 1015,
		LateErrorDataLoss = 1016,
		InfoNoDataLoss = 1017,

		/// <summary>
		/// WarningNoTarget and ErrorNoTarget, at 2006 and 2007, are declared after the 2008 and
		/// 2009 pair.
		/// </summary>
		WarningNoDataLoss = 2008,
		ErrorDataLoss = 2009,
		WarningNoTarget = 2006,
		ErrorNoTarget = 2007,
		
		WarningNoManagedObject = 2005,
		
		WarningNoDataLossWoMp = 1009,
		ErrorDataLossWoMp = 1010,
		StartDataCollection = 2010,
		EndDataCollection = 2011,
		EndDataCollectionWithWarning = 2012,
		EndDataCollectionWithErrors = 2013,
		WarningItemNoTarget = 2014,
		ErrorItemNoTarget = 2015,

        /// <summary>
        /// 6116 stands apart from the 1000s and 2000s ranges above.
        /// </summary>
        ErrorDataCollectorLicenseExpired = 6116

		#endregion
	}
}
