using System;

namespace Ellavan.Spa.Common
{
	/// <summary>
	/// Marks a parameter that must not be null; it documents the rule and checks nothing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
	internal sealed class NotNullAttribute : Attribute
	{
	}
}
