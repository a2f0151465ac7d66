/*
 * Adapts an event output to a node output. Each event is converted into nodes, and each node is
 * written to the wrapped output and disposed right after. Flush is forwarded unchanged.
 */
using System;
using FSCRLib.AuditArchive;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;

namespace FSCRLib.Impl.Interoperability
{
	internal class FsEvent2AcNodeOutput : IOutputConveyer<FsEvent>
	{
		public FsEvent2AcNodeOutput(AcNodeConverter converter, IOutputConveyer<Ellavan.AuditCore.IACNode> output)
		{
			this.converter = converter;
			this.output = output;
		}

		public void Write(FsEvent item)
		{
			foreach(Ellavan.AuditCore.IACNode node in this.converter.Convert(item))
				using (node)
					this.output.Write(node);
		}

        public void Flush()
        {
            output.Flush();
        }

		private AcNodeConverter converter;
		private IOutputConveyer<Ellavan.AuditCore.IACNode> output;
	}
}
