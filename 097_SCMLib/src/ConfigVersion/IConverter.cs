using SCMLib;
using SCMLib.Agent.PlanConfig.Version1;
using SCMLib.Agent.PlanConfig.Version2;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.ConfServer;
using SCMLib.DataCollectors.EventLog;
using SCMLib.NMC.NmcSessions.Version2;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version3;
using SCMLib.ServerSessions.Version4;
using SCMLib.TaskInfo.Version3;
using SCMLib.Throttling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{
    public interface IConverter
    {
        ICollection<Type> CanConvertFrom();
        object ConvertFrom(object config);
    }
}
