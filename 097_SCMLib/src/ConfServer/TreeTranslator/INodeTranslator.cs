using System;
using System.Collections.Generic;

namespace SCMLib.ConfServer.TreeTranslator
{
    public interface INodeTranslator<T>
    {
    }
}
