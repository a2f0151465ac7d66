/*
 * Holds three integers behind paired get and set methods and renders them as text through a format
 * string fetched from resources.
 */
using System.Xml.Serialization;

internal sealed class ValueHolder
{
    #region Private Data Members

    /// <summary>
    /// Each field starts at zero until its setter is called.
    /// </summary>
    private int _first;
    private int _second;
    private int _third;

    #endregion

    public int GetFirstValue()
    {
        return this._first;
    }

    public void SetFirstValue(int value)
    {
        this._first = value;
    }

    public int GetSecondValue()
    {
        return this._second;
    }

    public void SetSecondValue(int value)
    {
        this._second = value;
    }

    public int GetThirdValue()
    {
        return this._third;
    }

    public void SetThirdValue(int value)
    {
        this._third = value;
    }

    public override string ToString()
    {
        // The values fill format slots 0, 1 and 2 in order; string.Format throws if the fetched
        // format refers to a higher index.
        return string.Format(ResourceStrings2.GetString(-49805664), this.GetFirstValue(), this.GetSecondValue(), this.GetThirdValue());
    }
}
