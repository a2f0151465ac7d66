using System;
using System.Collections.Generic;

namespace SCMLib.DatabaseManagement
{
    public class SubjectData
    {
    }
}
