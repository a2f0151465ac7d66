/*
 * Wraps two calls to a hosted apps service. LogOn gets an auth token by posting an administrator's
 * credentials, and ChangePassword sends a user entry carrying a new password, authorised with that
 * token. The token exists only in _authKey, so LogOn must run before ChangePassword; LogOff clears
 * it. Each failure is stored in lastError, with Source set to the method name, and rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace PrivaLio.GoogleApps {
		
	public class CUsersManagement{
		/// <summary>
		/// Holds the token text after its auth= prefix. It is null before the first LogOn and empty
		/// after LogOff; in both cases the Authorization header carries no token.
		/// </summary>
		private string _authKey;
		private Exception lastErrorValue;
		private IWebProxy _proxy;

		public CUsersManagement(IWebProxy proxy){
			_proxy = proxy;
		}
		public Exception lastError{get{return lastErrorValue;}}

		public void ChangePassword(string userName, string newPwd){
			try{
				var doc = new XmlDocument();
				// The resource must hold an atom entry with an apps:property named password;
				// otherwise SelectSingleNode returns null and the assignment throws, which the
				// catch records.
				doc.LoadXml(LocalizedResources.ResourceText220());
				var nsmgr = new XmlNamespaceManager(doc.NameTable);
				nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
				nsmgr.AddNamespace("apps","http://schemas.google.com/apps/2006");
				doc.SelectSingleNode("atom:entry/apps:property[@name='password']",nsmgr).Attributes["value"].Value=newPwd;
				var request = (HttpWebRequest)WebRequest.Create("https://apps-apis.google.com/a/feeds/user/2.0/@corp.example/"+Uri.EscapeUriString(userName));
				request.Method = "PUT";
				request.ContentType = "application/atom+xml";
				request.Headers.Add("Authorization",String.Format("GoogleLogin auth={0}",_authKey));
				request.Proxy=_proxy;
				var buffer = (new UTF8Encoding()).GetBytes(doc.InnerXml);
				request.ContentLength = buffer.Length;
				var stream = request.GetRequestStream();
				stream.Write(buffer, 0, buffer.Length);
				stream.Close();
				// The response body is never read; a failing HTTP status surfaces as a
				// WebException from GetResponse.
				var response = (HttpWebResponse)request.GetResponse();
			}
			catch (Exception ex){
				lastErrorValue = ex;
				lastErrorValue.Source = "ChangePassword";
				throw;
			}
		}
		
		public void LogOn (string adminName, string password, string domain){
		//Request 
			try{
				var req = (HttpWebRequest)HttpWebRequest.Create("https://www.google.com/accounts/ClientLogin");
				req.Method="POST";
				req.ContentType="application/x-www-form-urlencoded";
				req.Proxy=_proxy;
				var buffer = (new UTF8Encoding()).GetBytes(String.Format("accountType=HOSTED&Email={0}&Passwd={1}&service=apps&service=apps",Uri.EscapeDataString(adminName+"@"+domain),Uri.EscapeDataString(password)));
				req.ContentLength = buffer.Length;
				var stream = req.GetRequestStream();
				stream.Write(buffer, 0, buffer.Length);
				stream.Close();
				
				
				
				//Response
				var resp = ((HttpWebResponse)req.GetResponse()).GetResponseStream();
				var resps = new List<byte>();
				// Reads one byte at a time until ReadByte returns -1 at the end of the stream.
				var i = resp.ReadByte();
				while (i !=-1){
					resps.Add(Convert.ToByte(i));
					i = resp.ReadByte();
				}
				_authKey = new UTF8Encoding().GetString(resps.ToArray());
				// Takes the first response line that starts with auth= in any case and drops those
				// five characters. If no such line exists, Find returns null and Remove throws.
				_authKey = Array.Find(_authKey.Split('\n'),a => a.ToLower().StartsWith("auth="));
				_authKey = _authKey.Remove(0,5);
			}		
			catch (Exception ex){
				lastErrorValue = ex;
				lastErrorValue.Source = "LogOn";
				throw;
			}
		}
		public void LogOff(){
			_authKey=string.Empty;
		}
	}
}
