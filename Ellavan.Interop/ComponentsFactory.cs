using System;
using System.Configuration;

namespace Ellavan.Interop
{
    /// <summary>
    /// Creates a product component by its registered name. The registration is the component's
    /// type ("Type, Assembly") in the program's appSettings under that name.
    /// </summary>
    public static class ComponentsFactory
    {
        public static T GetInstance<T>(string componentName)
        {
            string typeName = ConfigurationManager.AppSettings[componentName];
            if (string.IsNullOrEmpty(typeName))
                throw new InvalidOperationException("Component " + componentName + " is not registered.");
            return (T)Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }
}
