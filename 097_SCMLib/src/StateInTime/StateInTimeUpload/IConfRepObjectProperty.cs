using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepObjectProperty
    {
        string ObjectPropertyName { get; set; }
        string ObjectOriginalPropertyName { get; set; }
        bool IsSingleValued { get; set; }
    }
}
