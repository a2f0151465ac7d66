/*
 * Keeps one Filter.FilterOperand per FilterEntry in a dictionary and offers non-generic
 * enumeration, which yields KeyValuePair items in no set order.
 */
using System.Collections.Generic;
using System.Collections;
using sessioninterfaces;

internal sealed class FilterOperandMap : IEnumerable
{
    private Dictionary<FilterEntry, Filter.FilterOperand> operands = new Dictionary<FilterEntry, Filter.FilterOperand>();

    public FilterOperandMap(){}

    /// <summary>
    /// Dictionary.Add throws ArgumentException for an entry already present, and so does AddOr.
    /// </summary>
    public void Add(FilterEntry type, Filter.FilterOperand operand)
    {
        operands.Add(type, operand);
    }

    public void AddOr(FilterEntry type)
    {
        operands.Add(type, Filter.FilterOperand.Or);
    }

    public bool Contains(FilterEntry type)
    {
        return operands.ContainsKey(type);
    }

    public int GetCount()
    {
        return operands.Count;
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
        return operands.GetEnumerator();
    }
}
