/*
 * Represents one monitoring plan entry in the version 2 configuration and upgrades a version 1
 * entry into it. ConvertFrom copies the display name, display type and id but sets the target
 * server to the INVALID_TARGET marker, so IsTargetInvalid reports true until a real server is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace SCMLib.Agent.PlanConfig.Version2
{
    [Serializable]
    public class MonitoringPlanItem : SCMLib.ConfigVersion.IConverter
    {
		/// <summary>
		/// Marker placed in TargetServer by ConvertFrom in place of a real server name.
		/// </summary>
		public const string INVALID_TARGET = "INVALID_TARGET";
        private string _TargetServer;
        public string TargetServer { get { return _TargetServer; } set { _TargetServer = value; } }
        public string ItemDisplayName { get; set; }
        public string ItemDisplayType { get; set; }
        public string ItemId { get; set; }

		public bool IsTargetInvalid()
		{
			// Plain string equality, so a null target gives false.
			return this.TargetServer == INVALID_TARGET;
		}

        #region IConverter Members

        public ICollection<Type> CanConvertFrom()
        {
            return new Type[] { typeof(Version1.MonitoringPlanItem) };
        }

		public object ConvertFrom(object mpItem)
		{
			// value might be null
			if (mpItem == null)
				throw new ArgumentNullException("mpItem");

			// value might not match any of the supported source types 
			if (mpItem.GetType() != typeof(Version1.MonitoringPlanItem))
				throw new ArgumentOutOfRangeException(string.Format("Type {0} is not supported", mpItem.GetType()));
			// The exact type check above also rejects subclasses, so this cast cannot yield null.
			Version1.MonitoringPlanItem oldMPItem = mpItem as Version1.MonitoringPlanItem;

			return new MonitoringPlanItem
			{
				TargetServer = INVALID_TARGET,
				ItemDisplayName = oldMPItem.ItemDisplayName,
				ItemDisplayType = oldMPItem.ItemDisplayType,
				ItemId = oldMPItem.ItemId,
			};
		}
		#endregion
    }
}
