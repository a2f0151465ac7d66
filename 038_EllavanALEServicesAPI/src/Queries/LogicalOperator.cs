/*
 * Models And and Or as shared ICriteria nodes that can also evaluate themselves: Calculate
 * combines two booleans, Operator reports the enum value, and Accept hands the node to a criteria
 * visitor. GetOperator maps an enum value back to its shared instance.
 */
namespace Ellavan.ALE.Services.API.Queries
{
	using System;
	using System.Linq.Expressions;

	public abstract class LogicalOperator : ICriteria
	{
		#region Fields

		readonly LogicalOperatorType _operator;

		public static readonly LogicalOperator And = new AndOperator();

		public static readonly LogicalOperator Or = new OrOperator();

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Being private, only the nested sealed subclasses can call this, so the static And and Or
		/// fields are the only instances and reference comparison between operators is reliable.
		/// </summary>
		private LogicalOperator(LogicalOperatorType o)
		{
			this._operator = o;
		}

		#endregion

		#region Public Properties

		public abstract bool Calculate(bool left, bool right);

		public LogicalOperatorType Operator => this._operator;

		#endregion

		#region Public Methods and Operators

		public static LogicalOperator GetOperator(LogicalOperatorType o)
		{
			switch (o)
			{
				case LogicalOperatorType.And:
					return LogicalOperator.And;
				case LogicalOperatorType.Or:
					return LogicalOperator.Or;
			}

			// Reached only for values outside the enum's members, such as an integer cast like
			// (LogicalOperatorType)5.
			throw new ArgumentException();
		}

		public void Accept(ICriteriaVisitor visitor)
		{
			visitor.Visit(this);
		}

		#endregion

		#region Classes

		private sealed class AndOperator : LogicalOperator
		{
			#region Constructors and Destructors

			public AndOperator()
				: base(LogicalOperatorType.And)
			{
			}

			#endregion

			#region Public Methods and Operators

			public override bool Calculate(bool left, bool right)
			{
				return left && right;
			}

			#endregion
		}

		private sealed class OrOperator : LogicalOperator
		{
			#region Constructors and Destructors

			public OrOperator()
				: base(LogicalOperatorType.Or)
			{
			}

			#endregion

			#region Public Methods and Operators

			public override bool Calculate(bool left, bool right)
			{
				return left || right;
			}

			#endregion
		}

		#endregion
	}
}
