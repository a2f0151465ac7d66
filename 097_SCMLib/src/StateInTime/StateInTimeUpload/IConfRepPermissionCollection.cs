using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepPermissionCollection
    {
        void Add(IConfRepPermission item);
    }
}
