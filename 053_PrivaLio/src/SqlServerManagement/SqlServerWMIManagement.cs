/*
 * Manages a SQL Server instance through the WMI computer-management namespace. Connect splits a
 * "machine\instance" name, then tries three namespace paths in turn and keeps the last
 * ManagementScope in a field that every later query reads, so Connect must run before any other
 * member that queries WMI. Service lookups query SqlService objects of the SqlServer type and
 * match them to the instance name. Protocol members fetch the instance's ServerNetworkProtocol
 * object on each call and read ProtocolEnabled or invoke its Enable or Disable method.
 * RestartSqlServerService resolves the service name the same way and hands it to ServiceRestarter.
 */
using System.Collections.Generic;

namespace PrivaLio.SqlServerManagement
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.ServiceProcess;
    using System.Diagnostics;
  using Services;


    public class SqlServerWMIManagement : ManagementBase
    {

        /// <summary>
        /// Pairs a service's ServiceName and DisplayName as read from a WMI SqlService object.
        /// </summary>
        public class ServiceInfo
        {
            public string ServiceName;
            public string ServiceDisplayName;

            public ServiceInfo(string serviceName, string serviceDisplayName)
            {
                this.ServiceName = serviceName;
                this.ServiceDisplayName = serviceDisplayName;
            }
        }

        /// <summary>
        /// Values are cast to int and placed in the Type= or SqlServiceType= clause of the WQL
        /// queries; only SqlServer is used here.
        /// </summary>
        public enum SqlServiceType
		    {
			      SqlServer = 1,
			      SqlAgent = 2,
			      Search = 3,
			      SqlServerIntegrationService = 4,
			      AnalysisServer = 5,
			      ReportServer = 6,
			      SqlBrowser = 7,
            NotificationServer = 8
		    }

        private string serverName;
        private string machineName;
        private string instanceName;
        static string ConnectionStringPattern;
        static string localMachineConnectionStringPattern;
	      static string connectionStringPatternWOW64;

        /// <summary>
        /// Maps each protocol to the ProtocolName text used in the protocol query;
        /// GetSqlServiceProtocolMo indexes it directly, so a protocol without an entry throws
        /// KeyNotFoundException.
        /// </summary>
        static Dictionary<ServerProtocolType, string> protocolMap = new Dictionary<ServerProtocolType, string>();

	      /// <summary>
	      /// Sent as the __ProviderArchitecture context value on every connection attempt, so it
	      /// must be set before Connect to take effect.
	      /// </summary>
	      private WMIProviderArchitecture providerArchitecture = WMIProviderArchitecture.x64;
	      /// <summary>
	      /// Replaced by each ConnectToWMI attempt, so after a failed Connect it holds the last,
	      /// unconnected scope.
	      /// </summary>
	      private ManagementScope scope;
	      static string wmiWQLQueryPatternBase;
        static string wmiWQLQueryPatternInstanceID;
	      static string sqlServiceNamePattern;
        static string wmiWQLQueryPatternProtoMachineName;
	      static string wmiWQLQueryPatternSqlServiceAdvanced;

        /// <summary>
        /// Query patterns are filled with string.Format; for example, instance SQLEXPRESS and
        /// protocol TCPIP give "Select * From ServerNetworkProtocol Where InstanceName =
        /// 'SQLEXPRESS' And ProtocolName = 'Tcp'". The advanced-property pattern takes the type as
        /// {0} and the service name as {1}.
        /// </summary>
        static SqlServerWMIManagement()
        {
          ConnectionStringPattern = @"\\{0}\root\Microsoft\SqlServer\ComputerManagement15";
          localMachineConnectionStringPattern = @"\\.\root\Microsoft\SqlServer\ComputerManagement15";
          connectionStringPatternWOW64 = @"\\{0}\root\Microsoft\SqlServer\ComputerManagement15";

          protocolMap.Add(ServerProtocolType.NamedPipes, "NamedPipes");
	      protocolMap.Add(ServerProtocolType.SharedMemory, "Sm");
	      protocolMap.Add(ServerProtocolType.TCPIP, "Tcp");
	      protocolMap.Add(ServerProtocolType.VIA, "Via");

	      wmiWQLQueryPatternBase = @"Select * From SqlService Where Type={0}";
	      wmiWQLQueryPatternInstanceID = @"Select * From SqlService Where InstanceID='MSSQL${0}'";
	      sqlServiceNamePattern = @"MSSQL${0}";
        wmiWQLQueryPatternProtoMachineName = @"Select * From ServerNetworkProtocol Where InstanceName = '{0}' And ProtocolName = '{1}'";
	      wmiWQLQueryPatternSqlServiceAdvanced = @"Select * From SqlServiceAdvancedProperty Where ServiceName = '{1}' And SqlServiceType={0}";
        }

	/// <summary>
	/// Stops at the first path that connects. An ArgumentException from the instance check inside
	/// ConnectToWMI escapes at once, without trying the remaining paths.
	/// </summary>
	public void Connect(string serverName, string userName, string password)
	{
		ParseSQLServerName(serverName);

		string connectionString = string.Format(ConnectionStringPattern, machineName);

		//Try to connect with given ConnectionStringPattern (i.e. cross machine connection using Network share)
		if (ConnectToWMI(connectionString, userName, password)) return;

		// The local pattern has no placeholder, so machineName is ignored and the local machine is
		// targeted.
		connectionString = string.Format(localMachineConnectionStringPattern, machineName);

		//Fail - try to connect with localMachineConnectionStringPattern
		if (ConnectToWMI(connectionString, userName, password))
			return;

		connectionString = string.Format(connectionStringPatternWOW64, machineName);

		//Fail - try to connect with connectionStringPatternWOW64 (i.e. WOW64 instance with WMI 64 bit provider)
		if (ConnectToWMI(connectionString, userName, password))
			return;

		// If we get here, cannot connect
		throw new ArgumentException(string.Format("Unable to get WMI management instance for {0} ", MachineName));
	}

        /// <summary>
        /// True when the protocol query returns at least one object for this instance.
        /// </summary>
        public bool ProtocolExists(ServerProtocolType protocol)
        {
            return GetSqlServiceProtocolMo(protocol) != null;
        }

        public bool IsServerProtocolEnabled(ServerProtocolType protocol)
        {
            return IsSqlServiceProtocolEnabled(protocol);
        }

        public void EnableServerProtocol(ServerProtocolType protocol, bool enable)
        {
            SetSqlServiceProtocolEnabled(protocol, enable);
        }

        /// <summary>
        /// Looks the service name up through WMI again on every call, then restarts it on
        /// MachineName.
        /// </summary>
        public void RestartSqlServerService()
        {
            string serviceName = GetSqlService().ServiceName;
            ServiceRestarter restarter = new ServiceRestarter();
            restarter.Restart(serviceName, MachineName);
        }


#region Properties

        /// <summary>
        /// Each read runs a new WMI query and throws ArgumentException when no service matches the
        /// instance.
        /// </summary>
        public string SqlServiceDisplayName
		    {
            get { return GetSqlService().ServiceDisplayName;}
		    }

        public string SqlServiceName
		    {
            get { return GetSqlService().ServiceName; }
		    }

        public string MachineName
		    {
			      get { return machineName; }
		    }

        public string ServerName
        {
            get { return serverName; }
        }

        public string InstanceName
        {
            get { return instanceName; }
        }

        //Property to access ProviderArchitecture (i.e. 32-bit or 64-bit) to connect
		// This is used to connect to WOW64 provider from 64-bit .NET applications
	public WMIProviderArchitecture ProviderArchitecture
	{
		get { return providerArchitecture; }
		set { this.providerArchitecture = value; }
	}

#endregion

        /// <summary>
        /// "HOST\SQLEXPRESS" gives machine HOST and instance SQLEXPRESS; "HOST" alone gives
        /// instance MSSQLSERVER. Parts after a second backslash are ignored.
        /// </summary>
        private void ParseSQLServerName(string name)
        {
            serverName = name;
            string[] parts = name.Split('\\');
            machineName = parts[0];
            instanceName = parts.Length > 1 ? parts[1] : "MSSQLSERVER";
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added in front of a
        /// quote is not doubled again: O'Brien becomes O\'Brien.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    private List<ServiceInfo> GetSqlServices()
    {
        var result = new List<ServiceInfo>();

        var query = new ObjectQuery(string.Format(wmiWQLQueryPatternBase, (int)SqlServiceType.SqlServer));
        var searcher = new ManagementObjectSearcher(Scope, query);

        foreach (ManagementObject service in searcher.Get())
        {
            string serviceName = (string)service["ServiceName"];
            string serviceDisplayName = (string)service["DisplayName"];
            var info = new ServiceInfo(serviceName, serviceDisplayName);
            result.Add(info);
        }
        return result;
    }

    /// <summary>
    /// Returns the first matching advanced-property object, or null when the query returns none.
    /// </summary>
    private ManagementObject GetServiceInfoProperties(string serviceName)
    {
        ManagementObject serviceObj = null;
        var query = new ObjectQuery(string.Format(wmiWQLQueryPatternSqlServiceAdvanced, (int)SqlServiceType.SqlServer, EscapeWql(serviceName)));

        var searcher = new ManagementObjectSearcher(Scope, query);

        //Find out the service instance for specified SQL instance and machine 
        foreach(ManagementObject service in searcher.Get())
        {
				    serviceObj = service;
                break;
        }

        return serviceObj;
    }

    /// <summary>
    /// Matches the "MSSQL$" form of the name, ignoring case: instance SQLEXPRESS matches service
    /// MSSQL$SQLEXPRESS.
    /// </summary>
    private bool IsSqlServiceMatchInstance(ServiceInfo selectedService)
    {
        return selectedService.ServiceName.ToUpper().CompareTo(string.Format(sqlServiceNamePattern, instanceName.ToUpper())) == 0;
    }

    /// <summary>
    /// Matches a service whose name equals the instance name, ignoring case, such as MSSQLSERVER
    /// for the default instance.
    /// </summary>
    private bool IsSqlServiceMatch(ServiceInfo serviceName)
    {
        return String.Compare(serviceName.ServiceName.ToUpper(), this.instanceName.ToUpper()) == 0;
    }

    /// <summary>
    /// Tries the exact-name match first and the MSSQL$ form second; throws ArgumentException when
    /// neither finds a service.
    /// </summary>
    private ServiceInfo GetSqlService()
    {
    var sqlServiceList = GetSqlServices();
    var  service = sqlServiceList.Find(IsSqlServiceMatch);
    if (service != null)
        return service;
    service = sqlServiceList.Find(IsSqlServiceMatchInstance);

    if (service == null)
        throw new ArgumentException(string.Format("The WMI service for instance {0} is either not running or does not exist.",this.instanceName));
    return service;
}


        /// <summary>
        /// Runs the TCP protocol query only so that an unavailable provider raises its exception;
        /// the result is discarded.
        /// </summary>
        public void CheckWMIProviderAvailability()
        {
            var obj = GetSqlServiceProtocolMo(ServerProtocolType.TCPIP);
        }

        //Checks parameter machineName and instanceName at once
		private void CheckMachineNameMatch()
		{
			// Throws ArgumentException with the catalog message when no SqlService has InstanceID
			// 'MSSQL$<instance>' in the scope just connected.
			ObjectQuery query = new ObjectQuery(string.Format(wmiWQLQueryPatternInstanceID, EscapeWql(instanceName)));
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

            if(searcher.Get().Count == 0)
			{
				throw new ArgumentException(string.Format(
										 MessageCatalog.ExceptionBodyServiceStoppedOrMissing(),
										 instanceName));
			}
	}

	//Returns SqlServiceProtocol info for specified protocol on selected instance and machine
	private ManagementObject GetSqlServiceProtocolMo(ServerProtocolType protocol)
	{
		try
		{
			ObjectQuery query = new ObjectQuery(string.Format(wmiWQLQueryPatternProtoMachineName, EscapeWql(instanceName), protocolMap[protocol]));

			ManagementObjectSearcher searcher = new ManagementObjectSearcher(Scope, query);

			//Find out the service instance for specified SQL instance and machine 
			foreach (ManagementObject service in searcher.Get())
			return service;
		}
		catch (Exception exc)
		{
			// Turns the provider-missing failure into WMIProviderNotAvailableException; any other
			// exception is rethrown with its original stack.
			if (WMIProviderNotAvailableException.CheckProviderNotAvailable(exc))
				WMIProviderNotAvailableException.ThrowExceptionProviderNotAvailable(exc);
			else
				throw;
		}

		return null;
	}

		// Returns properties of SqlServiceProtocol

	private PropertyDataCollection GetSqlServiceProtocolProperties(ServerProtocolType protocol)
	{
            // Expects the protocol object to exist; ProtocolExists reports whether it does,
            // because a missing one comes back as null here.
            return GetSqlServiceProtocolMo(protocol).Properties;
	}

	private bool IsSqlServiceProtocolEnabled(ServerProtocolType protocol)
	{
		return (bool)GetSqlServiceProtocolProperties(protocol)["ProtocolEnabled"].Value;
	}

	/// <summary>
	/// Re-queries the protocol object and invokes its parameterless WMI Enable or Disable method.
	/// </summary>
	private void SetSqlServiceProtocolEnabled(ServerProtocolType protocol, bool enable)
	{
		if (enable)
		{
			GetSqlServiceProtocolMo(protocol).InvokeMethod("Enable", null);
		}
		else
		{
			GetSqlServiceProtocolMo(protocol).InvokeMethod("Disable", null);
		}
	}

		/// <summary>
		/// Returns whether the scope connected. Credentials are set only when userName is
		/// non-empty, otherwise the current identity is used. Connect errors are traced and
		/// swallowed so Connect can try the next path.
		/// </summary>
		private bool ConnectToWMI(string connectionString, string userName, string password)
		{
			Trace.TraceInformation(String.Format("Trying to connect to WMI instance on {0} ", connectionString));

			ConnectionOptions options = new ConnectionOptions();

			if (!string.IsNullOrEmpty(userName))
			{
				options.Username = userName;
				options.Password = password;
			}

			// Selects the 32-bit or 64-bit WMI provider for this connection.
			options.Context.Add("__ProviderArchitecture", ProviderArchitecture);

			this.scope = new ManagementScope(connectionString, options);

			try
			{
				scope.Connect();
			}
			catch (Exception e)
			{
				Trace.TraceError(string.Format("Exception during WMI scope.Connect {0}", e.Message));
			}

			if (scope.IsConnected)
				// Check that we connected to a valid WMI provider for SQL
				CheckMachineNameMatch();

			Trace.TraceInformation(string.Format("Connected - {0}", scope.IsConnected));

			return scope.IsConnected;
		}

	private ManagementScope Scope
	{
		get { return scope; }
	}

	}
}
