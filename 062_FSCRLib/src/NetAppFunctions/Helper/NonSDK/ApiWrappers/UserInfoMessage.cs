/*
 * Builds user-information and vFiler-list requests and turns their replies into NaUserInfo and
 * NaVFilerInfo objects. UserInfoMessage puts the requested name into the request.
 * UserInfoResultMessage keeps the same name only to report it when the reply holds no user.
 * VFilerListResultMessage walks each vFiler entry and collects its name, UUID, DNS domains, IP
 * addresses and one path selected by matching text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using System.Net;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    internal class UserInfoMessage : NaMessage
    {
        public UserInfoMessage(string request)
        {
            //Creating a root XML node
            XmlElement rootxml = Xml.CreateElement(v.mv(912345547));
            XmlElement value_xml = Xml.CreateElement(v.mv(912345581));
            value_xml.InnerText = request;
            rootxml.AppendChild(value_xml);
            XmlElement max_records_xml = Xml.CreateElement(v.mv(912345501));
            max_records_xml.InnerText = true.ToString();
            rootxml.AppendChild(max_records_xml);
            //append to the body node
            Xml[v.mv(912344935)].AppendChild(rootxml);
        }
    }

    internal class UserInfoResultMessage : ResultMessage
    {
        private string mRequest;

        /// <summary>
        /// Takes over the parent reply through the base constructor; the request string is stored
        /// only for the exception message.
        /// </summary>
        public UserInfoResultMessage(string request, ResultMessage parent) : base(parent)
        {
            mRequest = request;
        }

		public NaUserInfo UserInfo
        {
            get
            {
                Result.CheckStatus();
                NaUserInfo userinfo = new NaUserInfo();
                // Only the first matching element is read, because the loop returns on its first
                // pass; with no match, control falls through to the exception naming the request.
                foreach (XmlNode element in Xml.GetElementsByTagName(v.mv(912345475)))
                {
                    userinfo.Name = element[v.mv(912363489)].InnerText;
                    userinfo.FullName = element[v.mv(912345509)].InnerText;
                    // Each child of the capability container adds one entry, in document order.
                    foreach (XmlNode node in element[v.mv(912345173)].ChildNodes)
                    {
                        userinfo.AllowedCapabilities.Add(node.InnerText);
                    }
                    
                    return userinfo;
                }
                throw new ArgumentOutOfRangeException(mRequest);
            }
        }
    }

	internal class VFilerListMessage : NaMessage
    {
        public VFilerListMessage()
        {
            XmlElement el = Xml.CreateElement(v.mv(912345205));
            //append to the body node
            Xml[v.mv(912344935)].AppendChild(el);
        }
      
    }

    internal class VFilerListResultMessage : ResultMessage
    {
        
        public ICollection<NaVFilerInfo> VFilers
        {
            get
            {
                Result.CheckStatus();
                List<NaVFilerInfo> list = new List<NaVFilerInfo>();
                foreach (XmlNode info in Xml.GetElementsByTagName(v.mv(912345186)))
                {
                    NaVFilerInfo vfiler = new NaVFilerInfo();
                    vfiler.Name = info[v.mv(912363489)].InnerText;
                    vfiler.Uuid = info[v.mv(912345116)].InnerText;
                    foreach (XmlNode dns_info in info[v.mv(912345089)].ChildNodes)
                    {
                        // Entries that lack the domain child are skipped rather than failing.
                        if (dns_info[v.mv(912345142)] != null)
                            vfiler.DnsDomainList.Add(dns_info[v.mv(912345142)].InnerText);
                    }
                    foreach (XmlNode ip_info in info[v.mv(912345132)].ChildNodes)
                    {
                        if (ip_info[v.mv(912345299)] != null)
                            vfiler.IPList.Add(IPAddress.Parse(ip_info[v.mv(912345299)].InnerText));
                    }
                    foreach (XmlNode path_info in info[v.mv(912345283)].ChildNodes)
                    {
                        // Only paths whose selector child equals the fixed value set EtcPath. If
                        // several match, the last one wins; with none, EtcPath stays as
                        // NaVFilerInfo set it.
                        if (path_info[v.mv(912345328)].InnerText == v.mv(912345319))
                        {
                            vfiler.EtcPath = path_info[v.mv(912350883)].InnerText;
                        }
                    }
                    list.Add(vfiler);
                }
                return list;
            }
        }
    }
}
