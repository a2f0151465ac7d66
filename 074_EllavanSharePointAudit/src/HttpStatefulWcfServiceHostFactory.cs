/*
 * Replaces endpoint bindings with custom bindings built from WSHttpBinding when a service host
 * opens. The base size and object-graph limits are applied first. Then each endpoint's binding is
 * rebuilt according to its listen URI scheme, keeping the old transport's authentication scheme
 * and copying the message size and reader quotas. The security element is removed unless secure
 * conversation is on. The protected flags come from derived constructors and are read only when
 * the host opens. Two mapping methods turn AuthenticationSchemes into WCF client and message
 * credential types.
 */
namespace Ellavan.SharePoint.Audit
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;
	using Microsoft.SharePoint.Client.Services;
	using Microsoft.SharePoint.Client;
	using Microsoft.SharePoint;

	internal abstract class HttpStatefulWcfServiceHostFactory : CustomWcfServiceHostFactory
	{
		protected bool useSecureConv;
		protected bool useReliableMessages;

		/// <summary>
		/// The base runs first so the configured quotas are already on the BasicHttpBinding when
		/// ReconfigureBinding copies them. Reversing the order would lose them, because the base
		/// only handles BasicHttpBinding.
		/// </summary>
		protected override void DoHostOpenning(ServiceHost host)
		{
			base.DoHostOpenning(host);

			if (host.Description == null || host.Description.Endpoints == null)
			{
				return;
			}

			foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
			{
				if (endpoint != null && endpoint.Binding != null)
				{
					// Every endpoint that has a binding gets a replacement, not only
					// BasicHttpBinding endpoints.
					endpoint.Binding = ReconfigureBinding(endpoint.ListenUri, endpoint.Binding);
				}
			}
		}

		private Binding ReconfigureBinding(Uri baseAddress, Binding basicHttpBinding)
		{
			// The old binding's elements are read only to learn its transport authentication
			// scheme.
			BindingElementCollection bindingElements = basicHttpBinding.CreateBindingElements();

			WSHttpBinding reconfiguredBinding = null;
			AuthenticationSchemes authenticationSchemes = AuthenticationSchemes.None;
			if (baseAddress.Scheme == Uri.UriSchemeHttps)
			{
				reconfiguredBinding = new WSHttpBinding(SecurityMode.TransportWithMessageCredential, useReliableMessages);

				authenticationSchemes = bindingElements.Find<HttpsTransportBindingElement>().AuthenticationScheme;
			}
			else
			{
				// Plain HTTP uses message security only when secure conversation is on, and
				// otherwise uses none.
				SecurityMode securityMode = useSecureConv ? SecurityMode.Message : SecurityMode.None;
				reconfiguredBinding = new WSHttpBinding(securityMode, useReliableMessages);

				authenticationSchemes = bindingElements.Find<HttpTransportBindingElement>().AuthenticationScheme;
			}

			// For example, Ntlm sets the transport credential type to Ntlm, and with secure
			// conversation the message credential type becomes Windows.
			reconfiguredBinding.Security.Transport.ClientCredentialType =
				ClientCredentialTypeFromAuthenticationScheme(authenticationSchemes);

			if (useSecureConv)
			{
				reconfiguredBinding.Security.Message.ClientCredentialType =
					MessageCredentialTypeFromAuthenticationScheme(authenticationSchemes);
			}

			BasicHttpBinding oldHttpBinding = basicHttpBinding as BasicHttpBinding;
			if (oldHttpBinding != null)
			{
				reconfiguredBinding.MaxReceivedMessageSize = oldHttpBinding.MaxReceivedMessageSize;
				// The reader quotas object itself is assigned, so the new binding carries the
				// limits set by the base factory.
				reconfiguredBinding.ReaderQuotas = oldHttpBinding.ReaderQuotas;
			}

			// Wrapping in a CustomBinding exposes the elements, so the transport scheme can be set
			// and the security element removed.
			CustomBinding customBinding = new CustomBinding(reconfiguredBinding);

			// Sets the old authentication scheme on the first HTTP or HTTPS transport element
			// found.
			foreach (BindingElement bindingElement in customBinding.Elements)
			{
				HttpTransportBindingElement httpTransport = bindingElement as HttpTransportBindingElement;
				if (httpTransport != null)
				{
					httpTransport.AuthenticationScheme = authenticationSchemes;
					break;
				}

				HttpsTransportBindingElement httpsTransport = bindingElement as HttpsTransportBindingElement;
				if (httpsTransport != null)
				{
					httpsTransport.AuthenticationScheme = authenticationSchemes;
					break;
				}
			}

			if (!useSecureConv)
			{
				// Without secure conversation, the transport and its authentication scheme are
				// left to secure the channel.
				customBinding.Elements.Remove<SecurityBindingElement>();
			}

			return customBinding;
		}


		/// <summary>
		/// Basic and Digest map to UserName, and Negotiate, Ntlm and
		/// IntegratedWindowsAuthentication map to Windows. Anonymous and every combination without
		/// its own mapping, such as Digest with Negotiate, yield None.
		/// </summary>
		internal static MessageCredentialType MessageCredentialTypeFromAuthenticationScheme(
																		AuthenticationSchemes oneAuthScheme)
		{
			MessageCredentialType result = MessageCredentialType.None;
			switch (oneAuthScheme)
			{
				case AuthenticationSchemes.Digest:
					result = MessageCredentialType.UserName;
					break;

				case AuthenticationSchemes.Negotiate:
				case AuthenticationSchemes.IntegratedWindowsAuthentication:
					result = MessageCredentialType.Windows;
					break;

				case AuthenticationSchemes.Ntlm:
					result = MessageCredentialType.Windows;
					break;

				case AuthenticationSchemes.Basic:
					result = MessageCredentialType.UserName;
					break;

				case AuthenticationSchemes.Anonymous:
					result = MessageCredentialType.None;
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Negotiate:
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Ntlm:
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Negotiate | AuthenticationSchemes.Ntlm:
					break;
			}

			return result;
		}

		/// <summary>
		/// Ntlm maps to Ntlm, and Negotiate or IntegratedWindowsAuthentication (Negotiate with
		/// Ntlm) map to Windows. Basic and Digest keep their names, and other values yield None.
		/// </summary>
		internal static HttpClientCredentialType ClientCredentialTypeFromAuthenticationScheme(
																	AuthenticationSchemes oneAuthenticationScheme)
		{
			HttpClientCredentialType result = HttpClientCredentialType.None;
			switch (oneAuthenticationScheme)
			{
				case AuthenticationSchemes.Digest:
					result = HttpClientCredentialType.Digest;
					break;

				case AuthenticationSchemes.Negotiate:
				case AuthenticationSchemes.IntegratedWindowsAuthentication:
					result = HttpClientCredentialType.Windows;
					break;

				case AuthenticationSchemes.Ntlm:
					result = HttpClientCredentialType.Ntlm;
					break;

				case AuthenticationSchemes.Basic:
					result = HttpClientCredentialType.Basic;
					break;

				case AuthenticationSchemes.Anonymous:
					result = HttpClientCredentialType.None;
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Negotiate:
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Ntlm:
					break;
				case AuthenticationSchemes.Digest | AuthenticationSchemes.Negotiate | AuthenticationSchemes.Ntlm:
					break;
			}

			return result;
		}
	}
}
