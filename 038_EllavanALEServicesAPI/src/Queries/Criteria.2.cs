/*
 * Defines ICriteria, the visitor entry point for criteria nodes, and CriteriaOperator, the
 * comparison kinds a criterion may use.
 */
using System.Linq.Expressions;

namespace Ellavan.ALE.Services.API.Queries
{
	public interface ICriteria
	{
		#region Public Methods and Operators

		void Accept(ICriteriaVisitor visitor);

		#endregion
	}

	public enum CriteriaOperator
	{
		More,

		MoreOrEquals,

		Less,

		LessOrEquals,

		Equals,

		NotEquals,

		Matches
	}
}
