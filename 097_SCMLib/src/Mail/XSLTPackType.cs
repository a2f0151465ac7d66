using System;
using System.Collections.Generic;

namespace SCMLib.Mail
{
    public enum XSLTPackType
    {
    }
}
