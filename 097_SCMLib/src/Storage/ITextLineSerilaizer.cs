using System;
using System.Collections.Generic;

namespace SCMLib.Storage
{
    public interface ITextLineSerilaizer<T>
    {
    }
}
