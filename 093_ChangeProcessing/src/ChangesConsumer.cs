/*
 * Turns a CRVMChanges batch into audit nodes and passes them to an IChangeBatchSink.
 * ActivityRecordBuilder expands each change element into activity records, and one shared
 * ActivityRecordNodeBuilder wraps each record into a node. The sequence is lazy, so building
 * happens while the sink enumerates it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;
using Ellavan.Common.AuditCore.AuditArchive;
using PrivaLio.DataBase.CRVM;

internal sealed class ChangesConsumer : ICrvmChangesConsumer
{
	/// <summary>
	/// writer and taskInfo must be non-null, and changeTime plus the task identifiers go into the
	/// ActivityRecordBuilder that BuildNodes creates.
	/// </summary>
	public ChangesConsumer(IChangeBatchSink writer, TaskDescriptor taskInfo, DateTime changeTime, CancellationToken cancellationToken)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		if (taskInfo == null)
		{
			throw new ArgumentNullException("taskInfo");
		}
		this._writer = writer;
		this._taskInfo = taskInfo;
		this._changeTime = changeTime;
		this._cancellationToken = cancellationToken;
	}

	private IEnumerable<Ellavan.AuditCore.IACNode> BuildNodes(CRVMChanges crvmChanges)
	{
		ActivityRecordNodeBuilder nodeBuilder = new ActivityRecordNodeBuilder(new NodeFactory())
		{
			ProductId = new int?(ProductInfo.Get().ProductId)
		};
		ActivityRecordBuilder changeBuilder = new ActivityRecordBuilder(
			this._taskInfo.ServerName,
			this._taskInfo.ItemValue,
			this._changeTime,
			this._taskInfo.ManagedObjectGuid,
			this._taskInfo.CollectorGuid,
			this._taskInfo.ManagedObjectName);
		// Nothing runs until the result is enumerated. The token is checked once per change
		// element, so cancellation throws OperationCanceledException between elements.
		return (crvmChanges.changes).ToArray().SelectMany(delegate(object obj)
		{
			this._cancellationToken.ThrowIfCancellationRequested();
			return changeBuilder.Build((CRVMChangeElem)obj).Select(r =>
			{
				// The single node builder is mutated for each record, so each Create runs before
				// the next record overwrites ActivityRecord and NodeTime.
				nodeBuilder.ActivityRecord = r;
				nodeBuilder.NodeTime = r.Time;
				return nodeBuilder.Create();
			});
		});
	}

	public void AddChanges(CRVMChanges crvmChanges)
	{
		IEnumerable<Ellavan.AuditCore.IACNode> nodes = null;
		try
		{
			nodes = this.BuildNodes(crvmChanges);
			this._writer.SaveChanges(nodes);
		}
		finally
		{
			// nodes is null only when BuildNodes threw, and ToList enumerates the lazy sequence
			// again before disposing its IDisposable nodes.
			if (nodes != null)
			{
				nodes.ToList<Ellavan.AuditCore.IACNode>().ForEach(delegate(Ellavan.AuditCore.IACNode n)
				{
					IDisposable disposable = n as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				});
			}
		}
	}

	private readonly IChangeBatchSink _writer;
	private readonly TaskDescriptor _taskInfo;
	private readonly CancellationToken _cancellationToken;
	private readonly DateTime _changeTime;
}
