using System;
using System.Collections.Generic;

namespace SCMLib.SSLCertification
{
    public struct NCryptKeyName
    {
    }
}
