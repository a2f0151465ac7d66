using System;
using System.Collections.Generic;

namespace SCMLib.ConfServer.TreeTranslator
{
    public enum MemberFiltering
    {
    }
}
