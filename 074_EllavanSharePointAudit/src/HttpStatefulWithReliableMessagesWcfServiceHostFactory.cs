/*
 * Turns on reliable sessions and turns off secure conversation for the stateful factory, so HTTP
 * endpoints get no message security.
 */
namespace Ellavan.SharePoint.Audit
{
	/// <summary>
	/// Default wrapper for WcfServiceHostFactory.
	/// </summary>
	internal class HttpStatefulWithReliableMessagesWcfServiceHostFactory : HttpStatefulWcfServiceHostFactory
	{
		public HttpStatefulWithReliableMessagesWcfServiceHostFactory()
		{
			useSecureConv = false;
			useReliableMessages = true;
		}
	}
}
