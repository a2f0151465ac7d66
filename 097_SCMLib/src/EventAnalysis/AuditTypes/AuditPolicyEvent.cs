/*
 * Holds the fields of an audit-policy event, read from the parsed string parts under keys that
 * depend on the event id. SetKeys fills the category, the subcategory name or GUID, the change
 * strings and, for 4912, the target account. Public properties expose these values read-only to
 * the analyzer. User and domain come from event-specific keys, and the account SID is translated
 * to a name when possible.
 */
using EllaVan.Parsers;
using SCMLib.EventAnalysis.Events;
using System;
using System.Security.Principal;

namespace SCMLib.EventAnalysis.AuditTypes
{
	internal partial class AuditPolicyEvent : ParsedEventBase
	{
		private readonly IIdentityTranslator _identityParser;

		protected static readonly EventValidator validator = new AuditPolicyEventValidator();

		private string _user = Constants.AWPAE_USER;

		private string _domain = Constants.AWPAE_DOMAIN;

		private string _category;

		private string _subCategory;

		private Guid _subcategory;

		private string[] _changes;

		private string _policyForAccount;

		public AuditPolicyEvent(IIdentityTranslator identityParser)
		{
			_identityParser = identityParser;
		}

		/// <summary>
		/// Calls the user and domain overrides explicitly once the base constructor has run with
		/// the parent.
		/// </summary>
		public AuditPolicyEvent(IIdentityTranslator identityParser, ParsedEventBase parent) : base(parent)
		{
			_identityParser = identityParser;
			InitUser();
			InitDomain();
		}

		public static EventValidator Validator => validator;

		protected override void InitUser()
		{
			base.InitUser();
			// Replaces the base value with the part stored under this event's own user key; the
			// indexer requires that key to be present.
			User = strParts[_user];
		}

		protected override void InitDomain()
		{
			base.InitDomain();
			// Same pattern as InitUser, using the event-specific domain key.
			Domain = strParts[_domain];
		}

		public string Category => _category;

		private void SetCategory(string category)
		{
			_category = category;
		}

	    public string SubCategory => _subCategory;

		private void SetSubCategory(string subCategory)
		{
			_subCategory = subCategory;
		}

	    public Guid SubCategoryGuid => _subcategory;

		private void SetSubCategoryGuid(Guid subcategory)
		{
			_subcategory = subcategory;
		}

	    public string[] Changes => _changes;

		private void SetChanges(string[] changes)
		{
			_changes = changes;
		}

	    public string PolicyForAccount => _policyForAccount;

		private void SetPolicyForAccount(string policyForAccount)
		{
			_policyForAccount = policyForAccount;
		}

	    protected override void SetKeys()
		{
			switch (EventId)
			{
				case 4719:
					SetSubCategoryGuid(new Guid(strParts[Constants.SUBCATEGORY_KEY]));
					SetChanges(new[] { Funcs.UnescapeString(strParts[Constants.SUB_ID_NEW_AUDIT_POLICY_KEY]) });
					break;
				case 4817:
					SetCategory(Constants.SACL_LABEL);
					SetSubCategory(strParts[Constants.SUBCATEGORY_KEY]);
					// Stores the new policy first and the old policy second.
					SetChanges(new[] { Funcs.UnescapeString(strParts[Constants.SUB_ID_NEW_AUDIT_POLICY_KEY]), Funcs.UnescapeString(strParts[Constants.SUB_ID_OLD_AUDIT_POLICY_KEY]) });
					break;
				case 4912:
					// For 4912 the subcategory GUID is read from the key that holds the new policy
					// for the other ids.
					SetSubCategoryGuid(new Guid(strParts[Constants.SUB_ID_NEW_AUDIT_POLICY_KEY]));
					SetChanges(new[] { Funcs.UnescapeString(strParts[Constants.SUB_ID_OLD_AUDIT_POLICY_KEY]) });
					SetPolicyForAccount(ParseUserSid(Funcs.UnescapeString(strParts[Constants.TARGET_USER_SID]), _identityParser));
					break;
			}
		}

		/// <summary>
		/// Returns the translated account name, or the input string unchanged if it is not a valid
		/// SID or the translation throws.
		/// </summary>
		private string ParseUserSid(string sidString, IIdentityTranslator identityParser)
		{
			SecurityIdentifier sid = null;
			var sidName = sidString;

			try
			{
				sid = new SecurityIdentifier(sidString);
				sidName = identityParser.Sid2Name(sid);
			}
			catch
			{
				sidName = sidString;
			}

			return sidName;
		}
	}
}
