using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IOpenConnectionOperation
    {
        void Open();
    }
}
