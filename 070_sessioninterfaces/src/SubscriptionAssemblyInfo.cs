using System;
using PrivaLio;

namespace sessioninterfaces
{
    public static class SubscriptionAssemblyInfo
    {
        public static string AssemblyName { get { return ResourceLoader.ResolveString(520466213); } }

        public static string SubscriptionMailerType
        {
            get { return String.Format("{0}{1}", ResourceLoader.ResolveString(520466281), ResourceLoader.ResolveString(520466246)); }
        }
    }
}
