/*
 * Orders ADChangeDetails objects by their strPropName text using string CompareTo; arguments of
 * any other type make the cast throw.
 */
using System;
using System.Collections;
using Ellavan.ADA.Common;
using PrivaLio.DataBase.AD;

public sealed class PropertyNameComparer:IComparer
{
	public int Compare(Object x , Object y)
	{
		int result = 0;
		result = ((ADChangeDetails)x).strPropName.CompareTo(((ADChangeDetails)y).strPropName);
		return result;
	}
}
