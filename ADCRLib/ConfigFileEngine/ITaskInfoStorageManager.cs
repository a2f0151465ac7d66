namespace ADCRLib.ConfigFileEngine
{
	public interface ITaskInfoStorageManager
	{
		/// <summary>
		/// Fills ti from the domain's stored settings; false (ti unchanged) when none are stored.
		/// </summary>
		bool LoadTaskInfo(string domainName, ref CTaskInfo ti);

		void SaveTaskInfo(CTaskInfo ti, string domainName);
	}
}
