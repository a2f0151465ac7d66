/*
 * Wraps a notification configuration node and exposes two boolean options that read and write the
 * node's attributes directly, so any change lands in the node at once. Load renames the node to a
 * fixed name and adds either missing attribute as false. GetNode hands callers a clone, while the
 * instance keeps the original node and disposes it later.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class SummaryNotificationConfig : IACNodeCompatible, IDisposable
	{
		private IACNode _node;

		public SummaryNotificationConfig(IACNode node)
		{
			_node = node;
			Load();
		}

		private void Load()
		{
			if (!_node.Name.Equals("CollectionComparisionNotification"))
				_node.Name = "CollectionComparisionNotification";

			if (_node.CheckAttribute("AttachDetailsAsCSV") == null)
				_node.SetAttribute("AttachDetailsAsCSV", false);

			if (_node.CheckAttribute("IsArchiveAttach") == null)
				_node.SetAttribute("IsArchiveAttach", false);
		}

		public bool AttachDetailsAsCSV
		{
			get { return _node.GetAttributeBool("AttachDetailsAsCSV"); }
			set { _node.SetAttribute("AttachDetailsAsCSV", value); }
		}

		public bool IsArchiveAttach
        {
			get { return _node.GetAttributeBool("IsArchiveAttach"); }
			set { _node.SetAttribute("IsArchiveAttach", value); }
		}

		public IACNode GetNode()
		{
			return _node.CloneNode(false);
		}

		public void Dispose()
		{
			if (_node != null)
				_node.Dispose();
		}
	}
}
