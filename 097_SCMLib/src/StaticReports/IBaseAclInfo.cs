using Common;
using SCMLib.Impersonation;
using SCMLib.Properties;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StateInTimeUpload;
using SCMLib.StaticReports.DataBase;
using SCMLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace SCMLib.StaticReports
{
    public interface IBaseAclInfo
    {
        int AclStringHash { get; }
        string BaseAclString { get; }
        ConfRepACLType AclType { get; }
    }
}
