/*
 * Loads four string attributes from a directory object in the context's domain, binding with the
 * context's credentials, and keeps them for later reads through the getters. The constructor does
 * all the work: it binds, refreshes the property cache, copies the values and disposes the entry,
 * so the object holds no directory connection afterwards.
 */
using System.DirectoryServices;

internal sealed class DirectoryProperties
{
	private string primaryValue;

	private string secondaryValue;

	private string tertiaryValue;

	private string quaternaryValue;

	public DirectoryProperties(DomainContext context)
	{
		using (DirectoryEntry directoryEntry = new DirectoryEntry(string.Format(StringResolver.GetString(1705630612), context.GetDomain()), context.GetCredentials().UserName, context.GetCredentials().Password))
		{
			// RefreshCache loads the attributes from the server before Properties is read.
			directoryEntry.RefreshCache();
			PropertyCollection properties = directoryEntry.Properties;
			PopulateFromADProperties(properties);
		}
	}

	private void PopulateFromADProperties(PropertyCollection adProperties)
	{
		// Each attribute is copied only if present, and only its first value is taken; an absent
		// attribute leaves its field null.
		if (adProperties.Contains(StringResolver.GetString(1705630607)))
		{
			SetPrimaryValue(adProperties[StringResolver.GetString(1705630607)][0].ToString());
		}
		if (adProperties.Contains(StringResolver.GetString(1705630318)))
		{
			SetSecondaryValue(adProperties[StringResolver.GetString(1705630318)][0].ToString());
		}
		// The third key fills the quaternary field and the fourth key fills the tertiary field.
		if (adProperties.Contains(StringResolver.GetString(1705630283)))
		{
			SetQuaternaryValue(adProperties[StringResolver.GetString(1705630283)][0].ToString());
		}
		if (adProperties.Contains(StringResolver.GetString(1705630245)))
		{
			SetTertiaryValue(adProperties[StringResolver.GetString(1705630245)][0].ToString());
		}
	}

	public string GetPrimaryValue()
	{
		return primaryValue;
	}

	private void SetPrimaryValue(string value)
	{
		primaryValue = value;
	}

	public string GetSecondaryValue()
	{
		return secondaryValue;
	}

	private void SetSecondaryValue(string value)
	{
		secondaryValue = value;
	}

	public string GetTertiaryValue()
	{
		return tertiaryValue;
	}

	private void SetTertiaryValue(string value)
	{
		tertiaryValue = value;
	}

	public string GetQuaternaryValue()
	{
		return quaternaryValue;
	}

	private void SetQuaternaryValue(string value)
	{
		quaternaryValue = value;
	}
}
