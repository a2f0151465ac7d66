using System;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Ellavan.Spa.Common.Services
{
	/// <summary>
	/// Makes an unconfigured binding of the type a configuration element or binding section
	/// describes; the caller applies the configuration.
	/// </summary>
	internal static class BindingFactory
	{
		public static Binding GetBinding(IBindingConfigurationElement configuration)
		{
			var standard = configuration as StandardBindingElement;
			Type bindingType = standard == null
				? typeof(CustomBinding)
				: (Type)typeof(StandardBindingElement)
					.GetProperty("BindingElementType", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(standard, null);

			return (Binding)Activator.CreateInstance(bindingType);
		}

		public static Binding GetDefaultBinding(BindingCollectionElement bindings)
		{
			return (Binding)Activator.CreateInstance(bindings.BindingType);
		}
	}
}
