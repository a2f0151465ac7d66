using System;
using System.Linq.Expressions;
using System.Reflection;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Services.API.Queries
{
    /// <summary>
    /// A function criteria to be checked for an item.
    /// </summary>
    public class ExpressionCriteria : ICriteria
    {
        private readonly LambdaExpression _expression;
        private readonly Delegate _function;

        internal ExpressionCriteria(LambdaExpression expression)
        {
            _expression = expression;
            // Compiled once here so that CheckItem can be called for many items without compiling
            // again.
            _function = _expression.Compile();
        }

        /// <summary>
        /// Checks the given item passes the criteria.
        /// </summary>
        /// <param name="item">An item from the collection.</param>
        /// <returns>True, if the conditions passed, other way False.</returns>
        public bool CheckItem(object item)
        {
            // Throws if the lambda does not return bool, or if the item does not fit the lambda's
            // parameter type.
            return (bool)_function.DynamicInvoke(item);
        }

        #region Implementation of IVisitable

        public void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion

        #region — ConvertTo —

        /// <summary>
        /// Converts the criteria to a data critera using conversion rules.
        /// </summary>
        /// <param name="mapper">A delegate to change a property to whatever is needed.</param>
        /// <returns>A data criteria.</returns>
        public Criteria ConvertTo(Func<string, string> mapper)
        {
            // Only a single-parameter lambda can be mapped to one field of the item.
            if (_expression.Parameters.Count != 1)
                throw new BuildQueryException(StringTable.GetString(152089572));
            // Only a comparison body or a string method call can be converted; any other body
            // shape is rejected.
            var binaryExpression = _expression.Body as BinaryExpression;
            if (binaryExpression != null)
                return Convert(binaryExpression, mapper);
            var methodExpression = _expression.Body as MethodCallExpression;
            if (methodExpression != null)
                return Convert(methodExpression, mapper);
            throw new BuildQueryException(StringTable.GetString(152089554));
        }

        /// <summary>
        /// Converts methods of a string like ".Contains("test")" to criteria.
        /// </summary>
        /// <param name="operation">An operation.</param>
        private static Criteria Convert(MethodCallExpression operation, Func<string, string> mapper)
        {
            Expression propertyExpr;
            Expression valueExpr;
            // An instance string method with one argument: the receiver is the property and the
            // argument is the value.
            if (operation.Method.Name == StringTable.GetString(152089529) &&
                operation.Arguments.Count == 1 &&
                operation.Method.DeclaringType == typeof(string))
            {
                propertyExpr = operation.Object;
                valueExpr = operation.Arguments[0];
            }
            else if ((operation.Method.Name == StringTable.GetString(152089482) || operation.Method.Name == StringTable.GetString(152089502)) &&
                     operation.Arguments.Count == 2 &&
                     operation.Method.DeclaringType == typeof(StringExtensions))
            {
                propertyExpr = operation.Arguments[0];
                valueExpr = operation.Arguments[1];
            }
            else
                throw new BuildQueryException(StringTable.GetString(152089488));
            var property = GetProperty(propertyExpr);
            // Text matching is allowed only on string properties.
            if (property.PropertyType != typeof(string))
                throw new BuildQueryException(StringTable.GetString(152089159));
            // The value side is evaluated now, so captured variables are read when the criteria is
            // built, not when the query runs.
            var value = (IComparable)GetValue(valueExpr);
            return Criteria.Matches(mapper(property.Name), value);
        }

        private static Criteria Convert(BinaryExpression operation, Func<string, string> mapper)
        {
            // Checked before the operands, so an unsupported operator fails before any property or
            // value is evaluated.
            var op = GetOperator(operation.NodeType);
            // The property has to be on the left side; a constant on the left such as "5 < x.Size"
            // is rejected by GetProperty.
            var fieldName = GetProperty(operation.Left).Name;
            var value = (IComparable)GetValue(operation.Right);
            return new Criteria(mapper(fieldName), value, op);
        }

        /// <summary>
        /// Gets a value of an expression.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <returns>An object.</returns>
        private static object GetValue(Expression expression)
        {
            // The value expression has no parameters, so it is compiled and invoked here to get a
            // constant.
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        /// <summary>
        /// Gets a property of the item in the criteria.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <returns>A property info.</returns>
        private static PropertyInfo GetProperty(Expression expression)
        {
            var unaryExpression = expression as UnaryExpression;
            if (unaryExpression != null)
                if (expression.NodeType == ExpressionType.Convert)
                    return GetProperty(unaryExpression.Operand);
            var memberExpression = expression as MemberExpression;
            // Only direct properties of the lambda parameter are accepted; nested paths such as
            // x.A.B are rejected.
            if (memberExpression?.Expression.NodeType == ExpressionType.Parameter)
            {
                var memberInfo = memberExpression.Member as PropertyInfo;
                if (memberInfo != null)
                    return memberInfo;
            }
            throw new BuildQueryException(StringTable.GetString(152089138));
        }

        /// <summary>
        /// Gets a criteria operator from expression type.
        /// </summary>
        /// <param name="type">An expression type.</param>
        /// <returns>A criteria operator.</returns>
        private static CriteriaOperator GetOperator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.GreaterThan:
                    return CriteriaOperator.More;
                case ExpressionType.GreaterThanOrEqual:
                    return CriteriaOperator.MoreOrEquals;
                case ExpressionType.LessThan:
                    return CriteriaOperator.Less;
                case ExpressionType.LessThanOrEqual:
                    return CriteriaOperator.LessOrEquals;
                case ExpressionType.Equal:
                    return CriteriaOperator.Equals;
                case ExpressionType.NotEqual:
                    return CriteriaOperator.NotEquals;
                default:
                    throw new BuildQueryException(StringTable.GetString(152089324));
            }
        }

        #endregion
    }
}
