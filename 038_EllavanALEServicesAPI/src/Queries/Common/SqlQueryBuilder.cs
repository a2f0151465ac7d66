/*
 * Assembles a query string for one selection class by appending fragments to a single
 * StringBuilder in call order. The constructor writes the prefix, and the first AddCriteria or
 * StartSet also writes a one-time term text. Nothing is ever cleared, so an instance serves one
 * query, and callers must pair StartSet with EndSet themselves.
 */
using System;
using System.Management;
using System.Text;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Services.API.Queries.Common
{
    /// <summary>
    /// A builder of SQL like queries.
    /// </summary>
    public class SqlQueryBuilder : IStringQueryBuilder
    {
        private readonly StringBuilder _query;
        /// <summary>
        /// Stays false until the first criterion or set is opened, so the term text is written at
        /// most once per builder.
        /// </summary>
        private bool _addedExpressions;

        public SqlQueryBuilder(string selectionClass)
        {
            _query = new StringBuilder();
            AddPrefix(selectionClass);
        }

        public void AddCriteria(Criteria criteria)
        {
            AddTerm();
            AddStringExpression(criteria);
        }

        public void AddLogicalOperator(LogicalOperatorType logicalOperator)
        {
            AddLogicalOperatorExpression(logicalOperator);
        }

        public void StartSet()
        {
            AddTerm();
            _query.Append('(');
        }

        public void EndSet()
        {
            _query.Append(')');
        }

        public string BuildQuery()
        {
            return _query.ToString();
        }

        #region Helpers

        private static string ConvertCriteria(CriteriaOperator op)
        {
            switch (op)
            {
                case CriteriaOperator.More:
                    return StringTable.GetString(152088589);
                case CriteriaOperator.MoreOrEquals:
                    return StringTable.GetString(152088581);
                case CriteriaOperator.Less:
                    return StringTable.GetString(152088604);
                case CriteriaOperator.LessOrEquals:
                    return StringTable.GetString(152088596);
                case CriteriaOperator.Equals:
                    return StringTable.GetString(152088811);
                case CriteriaOperator.NotEquals:
                    return StringTable.GetString(152088803);
                case CriteriaOperator.Matches:
                    return StringTable.GetString(152088826);
                default:
                    // An operator without a mapping fails with NotImplementedException naming it;
                    // any term text already written stays in the query.
                    throw new NotImplementedException(string.Format(StringTable.GetString(152088783), op));
            }
        }

        private void AddPrefix(string selectionClass)
        {
            _addedExpressions = false;
            _query.Append(StringTable.GetString(152088736) + selectionClass);
        }

        private bool AddTerm()
        {
            // Returns true when the term was already present, and false when this call wrote it.
            if (_addedExpressions)
                return true;
            _addedExpressions = true;
            _query.Append(StringTable.GetString(152088715));
            return false;
        }

        private void AddStringExpression(Criteria criteria)
        {
            if (criteria.Operator == CriteriaOperator.Matches)
            {
                // Matches values are wrapped on both sides in the same table string and then take
                // the same quoting path as other strings.
                AddQuotedStringExpression(criteria, StringTable.GetString(152088733) + criteria.Value.ToString() + StringTable.GetString(152088733));
                return;
            }

            if (criteria.Value is DateTime)
            {
                var dtValue = (DateTime) criteria.Value;
                // DateTime values are written in the DMTF text form produced by
                // ManagementDateTimeConverter, then quoted.
                var dmtfValue = ManagementDateTimeConverter.ToDmtfDateTime(dtValue).ToString();
                AddQuotedStringExpression(criteria, dmtfValue);
                return;
            }

            if (criteria.Value is string)
            {
                AddQuotedStringExpression(criteria, criteria.Value.ToString());
                return;
            }
            // Any other value, such as a number, is written unquoted via ToString, and a null
            // value becomes an empty string.
            AddStringExpression(criteria, criteria.Value == null ? string.Empty : criteria.Value.ToString());
        }

        private void AddQuotedStringExpression(Criteria criteria, string value)
        {
            // Backslashes are doubled first so that the backslashes added for quotes are not
            // doubled again; for example a'b\c becomes a\'b\\c.
            var escapedValue = value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
            AddStringExpression(criteria, StringTable.GetString(152089036) + escapedValue + StringTable.GetString(152089036));
        }

        private void AddStringExpression(Criteria criteria, string value)
        {
            // Each expression is the field, the converted operator and the value, joined by one
            // separator string and framed by table strings at both ends.
            _query.Append(StringTable.GetString(152088725) + criteria.Field + StringTable.GetString(152089453)
                         + ConvertCriteria(criteria.Operator) + StringTable.GetString(152089453)
                         + value + StringTable.GetString(152089445));
        }

        private void AddLogicalOperatorExpression(LogicalOperatorType logicalOperator)
        {
            // The operator's enum name is lowercased and padded on both sides with the same
            // separator used inside expressions.
            _query.Append(StringTable.GetString(152089453) + logicalOperator.ToString().ToLower() + StringTable.GetString(152089453));
        }

        #endregion
    }
}
