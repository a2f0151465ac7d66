/*
 * Holds one monitoring plan entry: its target, display name and type, id, and a user name and
 * password, and serializes to XML. It can also be built from a Version0 MonitoringPlanItem.
 * CanConvertFrom names that Version0 type as the only accepted source, and ConvertFrom copies each
 * field across.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib;
using SCMLib.ConfigVersion;
using Version0 = SCMLib.Agent.PlanConfig.Version0;
using Version1 = SCMLib.Agent.PlanConfig.Version1;

namespace SCMLib.Agent.PlanConfig.Version1
{
    [Serializable]
    public class MonitoringPlanItem : IConverter
    {
        string targetString;
        /// <summary>
        /// The XmlIgnore alias keeps the target from being written twice; it is serialized only
        /// under ItemTargetString.
        /// </summary>
        [XmlIgnore]
        public string ItemTarget
        {
            get { return this.ItemTargetString; }
            set { this.ItemTargetString = value; }
        }

        public string ItemTargetString
        {
            get { return this.targetString; }
            set { this.targetString = value; }
        }

		string appName;
		public string ItemDisplayName
		{
			get { return appName; }
			set { appName = value; }
		}

		string appType;
		public string ItemDisplayType
		{
			get { return appType; }
			set { appType = value; }
		}

		string appId;
		public string ItemId
		{
			get { return appId; }
			set { appId = value; }
		}

		string _UserName;
		public string UserName
		{
			get { return _UserName; }
			set { _UserName = value; }
		}

		string _UserPassword;
		public string UserPassword
		{
			get { return _UserPassword; }
			set { _UserPassword = value; }
		}

		public ICollection<Type> CanConvertFrom()
		{
			return new Type[] { typeof(Version0.MonitoringPlanItem) };
		}
		public object ConvertFrom(object mpItem)
		{
			if (mpItem == null)
			{
				throw new ArgumentNullException(nameof(mpItem));
			}

			// The exact type comparison also rejects subclasses of the Version0 item, not only
			// unrelated types.
			if (mpItem.GetType() != typeof(Version0.MonitoringPlanItem))
			{
				throw new ArgumentOutOfRangeException($"Cannot convert {mpItem.GetType()} to MonitoringPlanItem");
			}

			Version0.MonitoringPlanItem plan = (Version0.MonitoringPlanItem)mpItem;

			// A new item is returned and the source object is left unchanged.
			return new MonitoringPlanItem()
			{
				ItemTargetString = plan.ItemTargetString,
				ItemDisplayName = plan.ItemDisplayName,
				ItemDisplayType = plan.ItemDisplayType,
				ItemId = plan.ItemId,
				UserName = plan.UserName,
				UserPassword = plan.UserPassword,
			};
		}
    }
}
