using System;
using System.Collections.Generic;
using System.Data;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IBulkCopyManager
    {
        void WriteToDatabase(DataTable[] Tables, string[] destinations);
    }
}
