/*
 * Loads the supported agent versions from an XML file in the library directory on first request,
 * caches them on the instance, and falls back to defaults when loading fails or finds no versions.
 */
namespace SCMLib.Omits
{
	using System;
	using System.Xml.Serialization;
	
	using PrivaLio.AgentsUpgrade;
	using SCMLib.Agent;

	public class GlobalOmitListProvider : IGlobalOmitListProvider
	{
		/// <summary>
		/// Предыдущие версии агентов
		/// </summary>
		protected SupportedAgentVersions sav;
		
		#region сохранение/загрузка настроек доступности агентов

		private static XmlSerializer savSerializer = new XmlSerializer(typeof(SupportedAgentVersions));

		/// <summary>
		/// Загружает файл доступности агентов
		/// </summary>
		/// <returns>Файл доступности агентов</returns>
		public SupportedAgentVersions GetSupportedAgentVersions()
		{
			// Loading runs once per instance, so later calls return the cached object even if the
			// file changes.
			if (this.sav == null)
			{
				// пытаемся загрузить файл
				string fileName = Funcs.Combine(Funcs.GetSCMLibDirectory(), InstallHelper.SupportedAgentVersionsFile);

				try
				{
					this.sav = XmlHelper.LoadFromXml<SupportedAgentVersions>(fileName, savSerializer);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Failed loading file {0}: {1}", fileName, e);
				}

				// A missing or unreadable file and an empty Versions list all lead to the default
				// set.
				if (this.sav == null || this.sav.Versions == null || this.sav.Versions.Count == 0)
				{
					this.sav = InstallHelper.CreateDefaultSupportedAgentVersions();
				}
			}

			return this.sav;
		}
		
		#endregion
	}
}
