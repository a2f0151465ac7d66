using System;

namespace Ellavan.ALE.Services.API.Queries
{
    /// <summary>
    /// A criteria of a query.
    /// </summary>
    public class Criteria : ICriteria
    {
        private readonly string _field;
        /// <summary>
        /// Comparisons such as More or Less rely on the value being IComparable; the value is not
        /// checked against the field's type here.
        /// </summary>
        private readonly IComparable _value;
        private readonly CriteriaOperator _criteriaOperator;

        /// <summary>
        /// Creates a new instance of the <see cref="Criteria"/> type.
        /// </summary>
        /// <param name="field">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <param name="criteriaOperator">An operator to be applied to the field and the value.</param>
        public Criteria(string field, IComparable value, CriteriaOperator criteriaOperator)
        {
            _field = field;
            _value = value;
            _criteriaOperator = criteriaOperator;
        }

        /// <summary>
        /// Gets a field name.
        /// </summary>
        public string Field => _field;

        /// <summary>
        /// Gets a value.
        /// </summary>
        public IComparable Value => _value;

        /// <summary>
        /// Gets an operator.
        /// </summary>
        public CriteriaOperator Operator => _criteriaOperator;

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.More"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria More(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.More);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.MoreOrEquals"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria MoreOrEquals(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.MoreOrEquals);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.Less"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria Less(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.Less);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.LessOrEquals"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria LessOrEquals(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.LessOrEquals);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.Equals"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria Equals(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.Equals);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.NotEquals"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria NotEquals(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.NotEquals);
        }

        /// <summary>
        /// Creates a criteria with <see cref="CriteriaOperator.Matches"/> operator using the properties provided.
        /// </summary>
        /// <param name="property">A field to be checked by the criteria.</param>
        /// <param name="value">A value to be checked with the criteria operator.</param>
        /// <returns>A criteria.</returns>
        public static Criteria Matches(string property, IComparable value)
        {
            return new Criteria(property, value, CriteriaOperator.Matches);
        }

        #region Implementation of IVisitiable

        /// <summary>
        /// Explicit implementation, so Accept is reachable only through an ICriteria reference.
        /// </summary>
        void ICriteria.Accept(ICriteriaVisitor o)
        {
            o.Visit(this);
        }

        #endregion
    }
}
