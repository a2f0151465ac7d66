/*
 * Wraps a configuration node for DML auditing, reading and writing every setting directly through
 * node attributes. The constructor fixes the node name and fills in any missing defaults. It also
 * adds a Rules child seeded with one rule that excludes master. ReadConfig must run before Rules
 * is used: m_rules stays null until then, and the Rules setter disposes the current list.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class DMLConfig : IACNodeCompatible, IDisposable
	{
		private IACNode node;
		private DMLRuleList m_rules;

		public DMLConfig(IACNode node)
		{
			this.node = node;
			InitializeConfig();
		}

		public void ReadConfig()
		{
			// Reading and writing back the same attribute stores the default of 60 on the node
			// when the attribute is absent.
			CommandExecuteTimeoutInSeconds = node.GetAttributeInt32("CommandExecuteTimeoutInSeconds", 60);
			m_rules = new DMLRuleList(node.GetChildByName("Rules"));
		}

		private void InitializeConfig()
		{
			if (!node.Name.Equals("DMLConfig"))
				node.Name = "DMLConfig";

			if (node.CheckChildByName("Rules") == null)
			{
				// The using blocks dispose the wrapper nodes after the default rule is written.
				// DMLRule's constructor first fills every attribute with defaults, then the
				// initializer overrides Type and DatabaseName.
				using (IACNode c = node.AddChild("Rules"))
				{
					using (IACNode first = c.AddChild())
						new DMLRule(first) { Type = DMLRuleType.Exclude, DatabaseName = "master" };
				}
			}

			if (node.CheckAttribute("Enabled") == null)
				node.SetAttribute("Enabled", false);
			if (node.CheckAttribute("MaxRows") == null)
				node.SetAttribute("MaxRows", (int)DMLAuditMaximumRows.RowAll);
			if (node.CheckAttribute("CommandExecuteTimeoutInSeconds") == null)
				node.SetAttribute("CommandExecuteTimeoutInSeconds", 60);
			if (node.CheckAttribute("UseTriggerOmit") == null)
				node.SetAttribute("UseTriggerOmit", true);
			if (node.CheckAttribute("Mode") == null)
				node.SetAttribute("Mode", (int)DMLMode.Trigger);
		}

		public int CommandExecuteTimeoutInSeconds
		{
			get { return node.GetAttributeInt32("CommandExecuteTimeoutInSeconds", 60); }
			set { node.SetAttribute("CommandExecuteTimeoutInSeconds", value); }
		}

		public bool Enabled
		{
			get { return node.GetAttributeBool("Enabled"); }
			set { node.SetAttribute("Enabled", value); }
		}

		public DMLMode Mode
		{
			get { return (DMLMode)node.GetAttributeInt32("Mode"); }
			set { node.SetAttribute("Mode", (int)value); }
		}

		public DMLAuditMaximumRows MaxRows
		{
			get { return (DMLAuditMaximumRows)node.GetAttributeInt32("MaxRows"); }
			set { node.SetAttribute("MaxRows", (int)value); }
		}

		public bool UseTriggerOmit
		{
			get { return node.GetAttributeBool("UseTriggerOmit"); }
			set { node.SetAttribute("UseTriggerOmit", value); }
		}

		public DMLRuleList Rules
		{
			get { return m_rules; }
			set
			{
				m_rules.Dispose();
				m_rules = value;
				SetIACNode("Rules", m_rules);
			}
		}

		private void SetIACNode(string name, IACNodeCompatible node)
		{
			// An existing child of that name is removed and disposed first; the replacement comes
			// from the object's GetNode and is renamed to name.
			IACNode d = this.node.CheckChildByName(name);
			if (d != null)
			{
				this.node.RemoveChild(d);
				d.Dispose();
			}
			IACNode newNode = node.GetNode();
			newNode.Name = name;
			this.node.AddChild(newNode);
		}

		public IACNode GetNode()
		{
			return node.CloneNode(true);
		}

		public void Dispose()
		{
			if (node != null)
				node.Dispose();
		}
	}
}
