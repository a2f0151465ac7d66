using System;
using System.Collections.Generic;
using System.Reflection;

namespace sessioninterfaces.Filter
{
    /// <summary>
    /// How a property value is compared with the value given in a clause.
    /// </summary>
    public enum FilterClause
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual
    }

    /// <summary>
    /// How a clause joins the next one; End closes the expression.
    /// </summary>
    public enum FilterOperand
    {
        And,
        Or,
        End
    }

    /// <summary>
    /// Filters a collection by clauses on the elements' public properties, read through
    /// reflection. The clauses are joined left to right, each by the operand given with it.
    /// </summary>
    public class ReflectiveFilter<Source, TCollection> where TCollection : ICollection<Source>, new()
    {
        private class Clause
        {
            public PropertyInfo Property;
            public IComparable Value;
            public FilterClause Kind;
            public FilterOperand Operand;
        }

        private List<Clause> clauses = new List<Clause>();

        public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
        {
            PropertyInfo info = typeof(Source).GetProperty(property);
            if (info == null)
                throw new ArgumentException(property);
            clauses.Add(new Clause { Property = info, Value = obj, Kind = fc, Operand = fo });
        }

        public void AddFilter(string property, IComparable obj, FilterClause fc)
        {
            AddFilter(property, obj, fc, FilterOperand.End);
        }

        public TCollection Filter(TCollection collection)
        {
            TCollection result = new TCollection();
            foreach (Source item in collection)
            {
                if (Matches(item))
                    result.Add(item);
            }
            return result;
        }

        private bool Matches(Source item)
        {
            bool result = true;
            FilterOperand join = FilterOperand.And;
            foreach (Clause clause in clauses)
            {
                bool match = Compare(clause, clause.Property.GetValue(item, null));
                result = (join == FilterOperand.Or) ? (result || match) : (result && match);
                join = clause.Operand;
            }
            return result;
        }

        private static bool Compare(Clause clause, object value)
        {
            int cmp = clause.Value == null
                ? (value == null ? 0 : 1)
                : -clause.Value.CompareTo(value);
            switch (clause.Kind)
            {
                case FilterClause.Equal: return cmp == 0;
                case FilterClause.NotEqual: return cmp != 0;
                case FilterClause.Greater: return cmp > 0;
                case FilterClause.GreaterOrEqual: return cmp >= 0;
                case FilterClause.Less: return cmp < 0;
                default: return cmp <= 0;
            }
        }
    }
}
