using System;

namespace Ellavan.ALE.Services.API.Queries
{
	/// <summary>
	/// Passes each criteria on to the next visitor after renaming its field through the mapper;
	/// every other item is passed on unchanged.
	/// </summary>
	public class FieldsMapperVisitor : ICriteriaVisitor
	{
		#region Fields

		private readonly Func<Criteria, Criteria> _mapper;
		private readonly ICriteriaVisitor _nextVisitor;

		#endregion

		#region Constructors and Destructors

		public FieldsMapperVisitor(Func<Criteria, Criteria> mapper, ICriteriaVisitor nextVisitor)
		{
			_mapper = mapper;
			_nextVisitor = nextVisitor;
		}

		#endregion

		#region Public Methods and Operators

		public void Visit(Criteria criteria)
		{
			_nextVisitor.Visit(_mapper(criteria));
		}

		public void Visit(ComposeCriteria composeCriteria)
		{
			_nextVisitor.Visit(composeCriteria);
		}

		public void Visit(LogicalOperator logicalOperator)
		{
			_nextVisitor.Visit(logicalOperator);
		}

		public void Visit(ExpressionCriteria expressionCriteria)
		{
			_nextVisitor.Visit(expressionCriteria);
		}

		#endregion
	}
}
