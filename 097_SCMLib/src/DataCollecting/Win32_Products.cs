/*
 * Splits the product entries under an uninstall registry key into two kinds: entries that pass
 * isMSIProduct become Win32_Product, and the rest become Win32_NonMSIProduct. Both EnumProducts
 * methods walk the same keys from EnumProductKeys and dispose each key once it has been checked. A
 * failure on one key is reported through the caller's error handler, traced only when the handler
 * returns true, and then skipped. Callers that want both kinds enumerate twice, so EnumProductKeys
 * runs twice.
 */
using Ellavan;
using Ellavan.Registry;
using SCMLib.Properties;
using System;
using System.Collections.Generic;

namespace SCMLib.DataCollecting
{
	internal class Win32_NonMSIProduct : Win32_ProductBase
	{
		public const string className = "Win32_NonMSIProduct";

		public Win32_NonMSIProduct(WinAPIRegistryKeyBase key, string sourceCollectServer)
			: base(key, sourceCollectServer)
		{
		}

		public override string ClassName => af.xh(-1182991538);

		/// <summary>
		/// Lazy iterator: no key is read until the caller enumerates, and a failing key is skipped
		/// rather than ending the enumeration.
		/// </summary>
		public static IEnumerable<Win32_ProductBase> EnumProducts(WinAPIRegistryKeyBase platformUninstallerKey, ErrorHandlerWithPredefinedProvider errorHandler, string user)
		{
			foreach (WinAPIRegistryKeyBase item in EnumProductKeys(platformUninstallerKey, errorHandler, user))
			{
				Win32_ProductBase product = null;
				try
				{
					if (!isMSIProduct(item))
					{
						product = new Win32_NonMSIProduct(item, user);
					}
				}
				catch (Exception ex)
				{
					string message = string.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, item.Path);
					if (errorHandler(message, ServerInfoProvider.GetVaildErrorCodeFromException(ex)))
					{
						Tracer.TraceFormatInfo(af.xh(-1182993419), Environment.NewLine, ex, item.Path, user);
					}
					continue;
				}
				finally
				{
					// Runs on every path, so the key is disposed even when a product was built
					// from it, before that product is yielded.
					item.Dispose();
				}
				// Null here means the key passed isMSIProduct, so it belongs to Win32_Product, not
				// an error.
				if (product == null)
				{
					continue;
				}
				yield return product;
			}
		}
	}
	internal class Win32_Product : Win32_ProductBase
	{
		public const string className = "win32_product";

		public Win32_Product(WinAPIRegistryKeyBase key, string sourceCollectServer)
			: base(key, sourceCollectServer)
		{
		}

		public override string ClassName => af.xh(-1182992180);

		public static IEnumerable<Win32_ProductBase> EnumProducts(WinAPIRegistryKeyBase platformUninstallerKey, ErrorHandlerWithPredefinedProvider errorHandler, string user)
		{
			foreach (WinAPIRegistryKeyBase item in EnumProductKeys(platformUninstallerKey, errorHandler, user))
			{
				Win32_ProductBase product = null;
				try
				{
					if (isMSIProduct(item))
					{
						product = new Win32_Product(item, user);
					}
				}
				catch (Exception ex)
				{
					string message = string.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, item.Path);
					if (errorHandler(message, ServerInfoProvider.GetVaildErrorCodeFromException(ex)))
					{
						Tracer.TraceFormatInfo(af.xh(-1182993419), Environment.NewLine, ex, item.Path, user);
					}
					continue;
				}
				finally
				{
					item.Dispose();
				}
				// Null here means a non-MSI entry, which Win32_NonMSIProduct.EnumProducts yields
				// instead.
				if (product == null)
				{
					continue;
				}
				yield return product;
			}
		}
	}
}
