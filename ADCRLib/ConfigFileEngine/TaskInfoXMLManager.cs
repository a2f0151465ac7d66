using System;
using System.IO;
using System.Xml.Serialization;

namespace ADCRLib.ConfigFileEngine
{
	/// <summary>
	/// Keeps each domain's task settings in its file (Constants.CHANGEREPORTER_SAVEINFO_PATH_FORMAT).
	/// </summary>
	public class TaskInfoXMLManager : ITaskInfoStorageManager
	{
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CTaskInfo));

		public bool LoadTaskInfo(string domainName, ref CTaskInfo ti)
		{
			string path = String.Format(Constants.CHANGEREPORTER_SAVEINFO_PATH_FORMAT, domainName);
			if (!File.Exists(path))
			{
				return false;
			}
			using (FileStream stream = File.OpenRead(path))
			{
				ti = (CTaskInfo)serializer.Deserialize(stream);
			}
			return true;
		}

		public void SaveTaskInfo(CTaskInfo ti, string domainName)
		{
			string path = String.Format(Constants.CHANGEREPORTER_SAVEINFO_PATH_FORMAT, domainName);
			using (FileStream stream = File.Create(path))
			{
				serializer.Serialize(stream, ti);
			}
		}
	}
}
