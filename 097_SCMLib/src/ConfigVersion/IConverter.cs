using System;
using System.Collections.Generic;

namespace SCMLib.ConfigVersion
{
    public interface IConverter
    {
    }
}
