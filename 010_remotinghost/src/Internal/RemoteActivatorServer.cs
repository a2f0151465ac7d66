using System;
using System.Reflection;

namespace remotinghost.Internal
{
    public class RemoteActivatorServer : MarshalByRefObject
    {
        public object Activate(Type type, object[] args)
        {
            return Activator.CreateInstance(type, args);
        }

        public object StaticInvoke(Type type, string method, object[] args)
        {
            return type.InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, args);
        }
    }
}
