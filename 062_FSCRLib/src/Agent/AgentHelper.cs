/*
 * Sends typed commands to an agent over a ClientSession, opening the session on first use. Each
 * call builds an AgentMessage tagged with the session id and a command string derived from the
 * operation type, sends it and blocks for one reply. Quick operations return the reply payload,
 * and long ones return a process Guid. PushDataToStorage chains a long operation, a data push
 * under its process id and a waiting thread wrapper.
 */
using System;
using System.Security.Policy;

using FSCRLib.Agent.Operations;
using FSCRLib.ObjectsModel.Impl;
using FSCRLib.ObjectsModel.Data;
using FSCRLib.Impl;
using FSCRLib.Properties;
using FSCRLib.TaskInfo;

namespace FSCRLib.Agent
{
	/// <exclude/>	
	internal class AgentHelper
	{
		private const uint DefaultOperationTimeout = 50;
		private const uint MaxOperationTimeout = 300;
		private readonly ClientSession _session;
		private uint _defaultTimeOut = DefaultOperationTimeout;

		public AgentHelper(ClientSession session)
		{
			_session = session;
		}

		public AgentHelper(ClientSession session, uint defaultOperationTimeout)
			: this(session)
		{
			_defaultTimeOut = defaultOperationTimeout;
		}

		/// <summary>
		/// Values above 300 are stored as 300, so 500 becomes 300; 50 is the default.
		/// </summary>
		public uint DefaultTimeOut
		{
			get { return _defaultTimeOut; }
			set
			{
				if (value <= MaxOperationTimeout)
					_defaultTimeOut = value;
				else
					_defaultTimeOut = MaxOperationTimeout;
			}
		}

		private void ConnectIfNeeded()
		{
			if (!_session.IsOpened)
				_session.Open();
		}

		/// <summary>
		/// Does nothing for an empty path list. Order matters: StartOperation gets the process id
		/// from the agent, PushData sends the files under that id, then the wrapper thread is
		/// started and joined. A Failure result rethrows the agent's exception.
		/// </summary>
		public void PushDataToStorage(string eventSourceName, StorageData params_, uint timeoutInSeconds)
		{
			if (params_.RelativeDataPaths.Count == 0)
				return;

			ConnectIfNeeded();
			SendFileSetResult<PushingRemoteFile, StorageData, NotRequired> async =
				new SendFileSetResult<PushingRemoteFile, StorageData, NotRequired>(this, params_, timeoutInSeconds);
			async.StartOperation();
			_session.PushData(async.ProcessID, eventSourceName, params_.RelativeDataPaths);
			async.Start();
			async.Wait();
			IOperationResult remoteResult = async.Result;
			if (remoteResult.ResultStatus == ResultType.Failure)
			{
				Tracer.TraceFormatInfo(Resources.PushDataToRemoteStorageFailed, remoteResult.ResultException);
				throw remoteResult.ResultException;
			}
		}

		/// <summary>
		/// A reply whose status is not Success throws the exception it carries; a payload of
		/// another type fails the cast with InvalidCastException.
		/// </summary>
		private TResult QuickInvoke<TOperation, TParam, TResult>(TParam arg, uint timeoutInSeconds)
            where TOperation : QuickOperation<TParam, TResult>
		{
			ConnectIfNeeded();

			AgentMessage request = new AgentMessage(_session.SessionId);
			request.CommandType = Operation.GetStringFromType(typeof(TOperation));
			request.Payload = arg;
			_session.SendMessage(request);
			AgentMessage response = _session.ReceiveMessage(timeoutInSeconds);

			if (response.CommandStatus.Result != ResultType.Success)
				throw response.CommandStatus.ResultException;

			return (TResult)(response.Payload);
		}

		private Guid InvokeLongOp<TOperation, TParam, TResult>(TParam arg, uint timeoutInSeconds)
            where TOperation : LongOperation<TParam, TResult>
		{
			ConnectIfNeeded();

			AgentMessage request = new AgentMessage(_session.SessionId);
			request.CommandType = Operation.GetStringFromType(typeof(TOperation));
			request.Payload = arg;
			_session.SendMessage(request);
			AgentMessage response = _session.ReceiveMessage(timeoutInSeconds);

			if (response.CommandStatus.Result != ResultType.Success)
				throw response.CommandStatus.ResultException;

			return (Guid)(response.Payload);
		}

		/// <summary>
		/// Uses the current default timeout. A TimeoutException passes through unchanged so callers
		/// can tell it apart; any other error becomes an AgentException with the original as inner
		/// exception.
		/// </summary>
		private Guid InvokeLongOp<TOperation, TParam, TResult>(TParam arg)
            where TOperation : LongOperation<TParam, TResult>
		{
			Guid procID;
			ConnectIfNeeded();
			try
			{
				procID = InvokeLongOp<TOperation, TParam, TResult>(arg, _defaultTimeOut);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(Resources.InvokeLongOp, typeof(TOperation), ex);
				if (ex is TimeoutException)
					throw;
				throw new AgentException(ex.Message, ex);
			}
			return procID;
		}

		/// <summary>
		/// Holds one long operation's parameters and process id; Wait joins the thread and rethrows
		/// a stored exception when one is set.
		/// </summary>
		sealed class SendFileSetResult<TOperation, TParam, TResult> : ThreadWrapper
			where TOperation : LongOperation<TParam, TResult>
		{
			private readonly TParam _description;
			private readonly uint _timeoutInSeconds;
			private readonly AgentHelper _self;

			private Exception _exception;
			private Guid _procID;
			private OperationResult<TResult> _result;

			public SendFileSetResult(AgentHelper self, TParam description, uint timeoutInSeconds)
			{
				_description = description;
				_timeoutInSeconds = timeoutInSeconds;
				_self = self;
			}

			public Guid ProcessID
			{
				get { return _procID; }
			}

			public OperationResult<TResult> Result
			{
				get { return _result; }
			}

			public void StartOperation()
			{
				_procID = _self.InvokeLongOp<TOperation, TParam, TResult>(_description);
			}

			public void Wait()
			{
				Join();

				if (_exception != null)
					throw _exception;
			}
		}
	}
}
