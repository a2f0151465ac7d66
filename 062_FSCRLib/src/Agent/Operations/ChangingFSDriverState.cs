/*
 * Moves the driver handled by FSAuditDriverHelper to the requested DriverStateType as a
 * long-running operation. It first installs or uninstalls the driver where needed and then stores
 * the target state in the agent configuration. After that it polls once per second until the
 * driver's running state matches the target. Any exception, including the polling timeout, becomes
 * a Failure result with the exception attached instead of leaving the worker thread.
 */
using System;
using FSCRLib.Agent.Driver;
using FSCRLib.Agent.Impl;
using FSCRLib.Agent.Version0;
using FSCRLib.Properties;
using Ellavan;

namespace FSCRLib.Agent.Operations
{
	internal sealed class ChangingFSDriverState : SimpleLongOperation<DriverStateType, NotRequired>
	{
		#region MyRegion
		public override ReturnedValueType ReturnedValueType
		{
			get
			{
				return ReturnedValueType.XmlSerializable;
			}
		}
		
		protected override OperationThreadBase<NotRequired> GetImpl()
		{
			return new OperationThread(this);
		}
		#endregion
	
		#region OperationThreadBases
		
		#region AgentOperationBackgroundWorker
  		private sealed class OperationThread : SimpleLongOperation<DriverStateType, NotRequired>.OperationThread<ChangingFSDriverState>
		{
			#region ThreadRun
			protected override void  ThreadRun()
			{
				AgentConfigurator configurator = AgentConfigurator.Instance;
				AgentConfig agentConfig = configurator.CurrentAgentConfig;
				DriverStateType desiredDriverState = this.operation.param;
				
				try
				{					
					//install/uninstall
					if( ( agentConfig.DriverSettings.DriverState == DriverStateType.Uninstalled || !FSAuditDriverHelper.IsDriverInstalled() )
						&& (desiredDriverState != DriverStateType.Uninstalled))
					{
						FSAuditDriverHelper.InstallDriver();
					}
					else
					{
						if( ( agentConfig.DriverSettings.DriverState != DriverStateType.Uninstalled || FSAuditDriverHelper.IsDriverInstalled() )
							&& (desiredDriverState == DriverStateType.Uninstalled ))
						{
							// For an uninstall, the Uninstalled state is saved to the
							// configuration first, then the thread waits 20 seconds, and only then
							// UninstallDriver is called.
							agentConfig.DriverSettings.DriverState = desiredDriverState;
							configurator.CurrentAgentConfig = agentConfig;
							System.Threading.Thread.Sleep(20000);
							FSAuditDriverHelper.UninstallDriver();
						}
					}

					//run/stop
					agentConfig.DriverSettings.DriverState = desiredDriverState;
					configurator.CurrentAgentConfig = agentConfig;
					if( desiredDriverState == DriverStateType.Running )
					{
						int nn = 0;
						// Each pass sleeps before checking the counter, so the timeout fires on
						// the pass where nn is already 30, after 31 sleeps or about 31 seconds.
						while(! FSAuditDriverHelper.IsDriverRunning() )
						{
							System.Threading.Thread.Sleep(1000);
							if( nn >= 30 ) 
								throw new System.TimeoutException(FSCRLib.Properties.Resources36.TimeOutWhileDriverStartup);
							nn ++;
						}
					}
					else
					{
						// Every target other than Running waits for the driver to stop, with the
						// same 31-pass limit.
						int nn = 0;
						while( FSAuditDriverHelper.IsDriverRunning() )
						{
							System.Threading.Thread.Sleep(1000);
							if( nn >= 30 ) 
								throw new System.TimeoutException(FSCRLib.Properties.Resources36.TimeOutWhileDriverStartup);
							nn ++;
						}
					}

					// Reached only when the install or uninstall step and the wait both finished
					// without throwing.
					this.OperationResult.ResultStatus = ResultType.Success;
				}
				catch(System.Exception ex)
				{
					this.OperationResult.ResultStatus = ResultType.Failure;
					this.OperationResult.ResultException = new AgentOperationException(ex);
				}
			}
			#endregion
		}
		#endregion

		#endregion
	}
}
