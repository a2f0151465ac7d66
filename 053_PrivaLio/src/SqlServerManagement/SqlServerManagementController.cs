using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using PrivaLio.BackgroundWork;

namespace PrivaLio.SqlServerManagement
{
	public class SqlServerManagementController
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception _exception;


		public void CheckAllowRemoteConnectionsSqlServerSettings(IWin32Window owner, string caption, string sqlServerName )
		{
			CheckAllowRemoteConnectionsSqlServerSettings(owner, caption, sqlServerName, string.Empty, string.Empty);
		}

		public void CheckAllowRemoteConnectionsSqlServerSettings(IWin32Window owner, string caption, string sqlServerName, string userName, string password)
		{
            var currentCursor = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				var server = sqlServerName;
				CreateOrAskUserForCreateWMIChanel(owner, caption, server, userName, password);

			}
			catch (Exception exc)
			{
			    SetException(exc);
				Cursor.Current = currentCursor;
				MessageBox.Show(owner, exc.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor.Current = currentCursor;
			}
		}
        /// <summary>
		/// Check properties of sql and if it's necessary ask for user for enabling of this properties.
		/// </summary>
		public void AsyncCheckAllowRemoteConnectionsSqlServerSettings(IWin32Window owner, string caption, string sqlServerName )
		{
            AsyncCheckAllowRemoteConnectionsSqlServerSettings(owner, caption, sqlServerName, string.Empty, string.Empty);
		}

        /// <summary>
        /// Check properties of sql and if it's necessary ask for user for enabling of this properties.
        /// </summary>
        public void AsyncCheckAllowRemoteConnectionsSqlServerSettings(IWin32Window owner, string caption, string sqlServerName, string userName, string password)
        {
            var frm = BackgroundWorkerCreator.Create<ConnectionArguments>();
            var newCaption = caption;
            var labelText = string.Format(MessageCatalog.ConnectingToServerLabel(), sqlServerName);
            frm.ShowWaitProgress(newCaption, labelText, owner);

            var frmData = new ConnectionArguments();
            frmData.SetServerName(sqlServerName);
            frmData.SetUserName(userName);
            frmData.SetPassword(password);

            frm.DoWork(a => a.SetManager(CreateOrAskUserForCreateWmiChanel(a.GetServerName(), a.GetUserName(), a.GetPassword())), frmData);

	        if (frmData.GetManager() == null)
				throw new ArgumentException(string.Format(MessageCatalog.ConnectionNotEstablished(), sqlServerName));


	        CheckSqlServerNamedPipesApproved(owner, caption, frmData.GetManager());
		}

        private void CheckSqlServerNamedPipesApproved(IWin32Window owner, string caption, ManagementBase sqlServerWMIManagement)
	    {
            if (sqlServerWMIManagement.IsServerProtocolEnabled(ServerProtocolType.TCPIP))
                return;

            if (!AskUserForEnablingTCPIPProperty(owner, caption, sqlServerWMIManagement.ServerName, sqlServerWMIManagement.SqlServiceDisplayName))
                return;

	        sqlServerWMIManagement.EnableServerProtocol(ServerProtocolType.TCPIP, true);
	        sqlServerWMIManagement.RestartSqlServerService();
	    }

        private void CreateOrAskUserForCreateWMIChanel(IWin32Window owner, string caption, string sqlServerName, string userName, string password)
		{
            var server = sqlServerName;
            var manager = CreateOrAskUserForCreateWmiChanel(server, userName, password);
            CheckSqlServerNamedPipesApproved(owner, caption, manager);

		}

        private ManagementBase CreateOrAskUserForCreateWmiChanel( string serverName, string userName, string password)
		{
			ManagementBase manager = null;
			try
			{
				manager = CreateWmiChannelWithNativeArchitecture(serverName, userName, password);
			}
			catch (WMIProviderNotAvailableException)
			{
				manager = CreateWMIChannelWithInvertedArchitecture(serverName, userName, password);
			}
			return manager;
		}

		private static bool IsUserPermissionException(SqlException exception)
		{
			if (exception.Number == 10054)
				return true;

			return exception.Number == 233;
		}


		public void WaitForRemoteConnectionsAllowed(CheckRemoteConnections func)
		{
			for (var i = 5; i > 0; i--)
			{
				SqlException exception = null;
				try
				{
					if (func())
						break;
				}
				catch (SqlException exc)
				{
					exception = exc;
					if (!IsUserPermissionException(exception))
					{
						throw;
					}
				}

			    System.Threading.Thread.Sleep(2000);
			}
		}

		public delegate bool CheckRemoteConnections();

        private bool AskUserForEnablingTCPIPProperty(IWin32Window owner, string caption, string serverName, string serviceDisplayName)
        {
            var warning = string.Format(MessageCatalog.TcpIpIsDisabled(), serverName, serviceDisplayName);
            return MessageBox.Show(owner, warning, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

		private ManagementBase CreateWMIChannelWithArchitecture(string serverName, string userName, string password, WMIProviderArchitecture architrcture)
		{
			ManagementBase manager = new SqlServerWMIManagement();
			manager.ProviderArchitecture = architrcture;
			manager.Connect(serverName, userName, password);
			manager.CheckWMIProviderAvailability();
			return manager;
		}

		private ManagementBase CreateWmiChannelWithNativeArchitecture(string serverName, string userName, string password)
		{
			return CreateWMIChannelWithArchitecture(serverName, userName, password, WMIProviderArchitecture.x64);
		}

		private ManagementBase CreateWMIChannelWithInvertedArchitecture(string serverName, string userName, string password)
		{
			return CreateWMIChannelWithArchitecture(serverName, userName, password, WMIProviderArchitecture.x32);
		}

        public bool IsError
        {
            get { return Exception != null; }
        }
        public Exception Exception
        {
            get { return _exception; }
        }

        void SetException(Exception exception)
        {
            _exception = exception;
        }

        private sealed class ConnectionArguments
        {
            private string _serverName;
            private string _userName;
            private string _password;
            private ManagementBase _manager;

            public string GetServerName()
            {
                return _serverName;
            }

            public void SetServerName(string serverName)
            {
                _serverName = serverName;
            }

            public string GetUserName()
            {
                return _userName;
            }

            public void SetUserName(string userName)
            {
                _userName = userName;
            }

            public string GetPassword()
            {
                return _password;
            }

            public void SetPassword(string password)
            {
                _password = password;
            }

            public ManagementBase GetManager()
            {
                return _manager;
            }

            public void SetManager(ManagementBase manager)
            {
                _manager = manager;
            }
        }
    }
}
