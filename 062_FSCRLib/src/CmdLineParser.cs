/*
 * Turns a space-separated line of "-key=value" parameters into settings on a CTaskInfo, applying
 * each recognised key in turn and failing on the first malformed or unknown one. It also builds
 * and recognises "-ProfileId=..." lines, which name an XML profile file instead of carrying
 * settings inline. The edition given at construction decides whether the storage-related keys take
 * effect.
 */
namespace FSCRLib
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.XPath;
	using FSCRLib.ConfServer;
	using FSCRLib.TaskInfo.Version0;
	using Ellavan;
	using Ellavan.AuditCore;
	using Ellavan.PELVEVO.Session;
	using Ellavan.Utilities;

	public class CmdLineParser
	{
		/// <summary>
		/// List-valued options (fsrv, adms, acsadm) are split on this; it passes through
		/// Convert.ToChar, so it must stay exactly one character.
		/// </summary>
		public const string Separator = ";";

		protected const string OptionSeverlist = "fsrv"; // file server list
		protected const string OptionUseAdminshares = "useadm"; // use administrative shares
		protected const string OptionUseAgent = "useagent";
		protected const string OptionAdminsAccess = "acsadm"; // administrators access
		protected const string OptionSmtpSrv = "srv"; // smtp server
		protected const string OptionSmtpSrvPort = "srvpo"; // port
		protected const string OptionSmtpSrvFromAddress = "srvu"; // from address (username)
		protected const string OptionSmtpSrvPass = "srvpa"; // password
		protected const string OptionSmtpNotifyAdmind = "notadm"; // notify administrators
		protected const string OptionAdmins = "adms"; // administrators
		protected const string OptionPolicyAdmins = "plcadms"; // policy admins
		protected const string OptionSavePath = "storage"; // path to local storage
		protected const string OptionStoreOn = "storeon"; // store data on workstation
		protected const string OptionAgents = "agents";
		protected const string OptionStoreMonths = "storemonths"; // store entries for n last months
		protected const string OptionSaveToDB = "savetodb"; // save files to database
		protected const string OptionShadowcopy = "shadowcopy"; // using shadow copy

		/// <summary>
		/// For any edition other than FullEdition, the keys storeon, storemonths, savetodb and
		/// shadowcopy are still accepted but leave the task info unchanged.
		/// </summary>
		private readonly EditionType m_Edition = EditionType.FullEdition;

		public CmdLineParser( EditionType edition )
		{
			m_Edition = edition;
		}

		public static string GenerateCmdLine( Guid profileId )
		{
			// Produces the form that IsXmlConfig and ExtractProfileName recognise.
			return "-ProfileId=" + Funcs.MoIdToString( profileId );
		}

		public static bool IsXmlConfig( string paramsLine )
		{
			if ( paramsLine == null ) { throw new ArgumentNullException( "paramsLine" ); }

			paramsLine = paramsLine.Trim();

			// Case-insensitive prefix test after trimming, so " -profileid=x" also counts as an
			// XML config line.
			if ( paramsLine.StartsWith( "-ProfileId", StringComparison.OrdinalIgnoreCase ) )
			{
				return true;
			}

			return false;
		}

		public bool ConvertParamsLineToTaskInfo( string strParams, CTaskInfo ti )
		{
			if ( strParams == null ) { throw new ArgumentNullException( "strParams" ); }

			// Splitting on single spaces turns doubled or trailing spaces into empty entries, and
			// ConvertParamsToTaskInfo rejects those; a value containing a space therefore has to
			// be encoded.
			string[] astrParams = strParams.Split( " ".ToCharArray() );

			return ConvertParamsToTaskInfo( astrParams, ti );
		}

		public static bool ExtractProfileName( string strParams, out string profileName )
		{
			if ( strParams == null ) { throw new ArgumentNullException( "strParams" ); }

			profileName = null;

			strParams = strParams.Trim();

			if ( strParams.StartsWith( "-ProfileId", StringComparison.OrdinalIgnoreCase ) )
			{
				try
				{
					// Takes the text between the first and second '='; "-ProfileId=" yields an
					// empty name and true, while "-ProfileId" with no '=' throws on index 1 and
					// returns false.
					profileName = strParams.Split( new char[] { '=' } )[1];
				}
				catch ( Exception )
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		public string GetXmlConfigPath( string profileName )
		{
			// The profile name becomes "<name>.xml" inside the edition's XML directory.
			return Funcs.Combine( Funcs.GetXmlPath( m_Edition ), profileName + ".xml" );
		}

		/// <summary>
		/// Stops at the first bad parameter, but parameters applied before it stay on ti, so a
		/// false result can leave ti partly updated.
		/// </summary>
		private bool ConvertParamsToTaskInfo( string[] astrParams, CTaskInfo ti )
		{
			int pos;
			bool result = true;

			foreach ( string p in astrParams )
			{
				// all parameters are delimited by spaces:
				if ( p.Length > 0 && p[0] != '-' )
				{
					result = false;
					break;
				}

				pos = p.IndexOf( '=' );
				if ( pos == -1 || pos == 0 )
				{
					result = false;
					break;
				}

				// Example: "-srvpo=25" gives key "srvpo" and value "25"; "-srv=" gives key "srv"
				// and an empty value.
				string strKey = p.Substring( 1, pos - 1 );
				string strValue = string.Empty;
				if ( p.Length - pos - 1 > 0 )
				{
					strValue = p.Substring( pos + 1, p.Length - pos - 1 );
				}

				// A parse failure inside ParseOneParameter (for example a non-numeric port) throws
				// rather than returning false.
				result = ParseOneParameter( strKey, strValue, ti );

				if ( !result )
				{
					break;
				}
			}

			return result;
		}

		private bool ParseOneParameter( string key, string value, CTaskInfo ti )
		{
			bool bRecognized = true;

			// Keys are matched case-sensitively, so "-FSRV=..." is treated as unknown.
			if ( OptionSeverlist == key )
			{
				// Each list option replaces the previous contents, so if a key repeats, the last
				// occurrence wins.
				ti.ServerColl.Clear();
				ti.ServerColl.AddRange( CTaskInfo.ListServersFromString( value.Split( Convert.ToChar( Separator ) ) ) );
			}
			else if ( OptionUseAdminshares == key )
			{
				// Accepts "true"/"false" in any letter case; any other text throws
				// FormatException.
				ti.UseAdminShares = Convert.ToBoolean( value, System.Globalization.CultureInfo.InvariantCulture );
			}
			else if ( OptionUseAgent == key )
			{
				ti.UseAgent = Convert.ToBoolean( value, System.Globalization.CultureInfo.InvariantCulture );
			}
			else if ( OptionSmtpSrv == key )
			{
				ti.SmtpServer = value;
			}
			else if ( OptionSmtpSrvPort == key )
			{
				ti.SmtpPort = Int32.Parse( value, System.Globalization.CultureInfo.InvariantCulture );
			}
			else if ( OptionSmtpSrvFromAddress == key )
			{
				ti.SmtpFromAddress = value;
			}
			else if ( OptionSmtpSrvPass == key )
			{
				ti.SmtpPass = value;
			}
			else if ( OptionAdmins == key )
			{
				ti.AdminAddrs.Clear();
				ti.AdminAddrs.AddRange( value.Split( Convert.ToChar( Separator ) ) );
			}
			else if ( OptionAdminsAccess == key )
			{
				ti.AdminAddrsAccess.Clear();
				ti.AdminAddrsAccess.AddRange( value.Split( Convert.ToChar( Separator ) ) );
			}
			else if ( OptionSavePath == key )
			{
				// URL-decoding lets a path keep characters the space split would break, e.g.
				// "C%3A%5Cmy+data" becomes "C:\my data".
				ti.StrLocalSavePath = System.Web.HttpUtility.UrlDecode( value );
			}
			else if ( OptionStoreOn == key )
			{
				// Other editions skip the assignment but still return true.
				if ( m_Edition == EditionType.FullEdition )
				{
					ti.SaveHistory = Convert.ToBoolean( value, System.Globalization.CultureInfo.InvariantCulture );
				}
			}
			else if ( OptionStoreMonths == key )
			{
				if ( m_Edition == EditionType.FullEdition )
				{
					ti.MonthsToSave = Convert.ToInt32( value, System.Globalization.CultureInfo.InvariantCulture );
				}
			}
			else if ( OptionSaveToDB == key )
			{
				if ( m_Edition == EditionType.FullEdition )
				{
					ti.SaveToDB = Convert.ToBoolean( value, System.Globalization.CultureInfo.InvariantCulture );
				}
			}
			else if ( OptionShadowcopy == key )
			{
				if ( m_Edition == EditionType.FullEdition )
				{
					ti.UseShadowCopy = Convert.ToBoolean( value, System.Globalization.CultureInfo.InvariantCulture );
				}
			}
			else
			{
				// An unrecognised key makes the whole line conversion return false.
				bRecognized = false;
			}

			return bRecognized;
		}
	}
}
