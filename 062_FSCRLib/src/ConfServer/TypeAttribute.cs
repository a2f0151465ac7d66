/*
 * Attribute that attaches a string name to a class. AllowMultiple lets one class carry several
 * names. The name is given to the constructor and can be replaced later through Name.
 */
using System;
using System.Windows;
using System.Data.Common;
using System.Management;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Windows.Forms;
using System.DirectoryServices;
namespace FSCRLib.ConfServer
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	class TypeAttribute : Attribute
	{
		 /// <summary>
		 /// The constructor is internal, so only code in this assembly can apply the attribute.
		 /// </summary>
		 internal TypeAttribute(string name)
		{
			this._name = name;
		}
		public string Name
		{
			get 
			{
				return this._name; 
			}
			set
			{
				this._name = value; 
			}
		}
		string _name;
	}
}
