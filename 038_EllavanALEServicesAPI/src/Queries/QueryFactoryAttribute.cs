/*
 * Attribute marking query factory types; ItemType holds the type passed to the constructor, or
 * null when the parameterless form is used, as on IComputerManager.
 */
using System;

namespace Ellavan.ALE.Services.API.Queries
{
	public class QueryFactoryAttribute : Attribute
	{
		#region Fields

		readonly Type _queryItemType;

		#endregion

		#region Constructors and Destructors

		public QueryFactoryAttribute()
		{
		}

		public QueryFactoryAttribute(Type queryItemType)
		{
			this._queryItemType = queryItemType;
		}

		#endregion

		#region Public Properties

		public Type ItemType => this._queryItemType;

		#endregion
	}
}
