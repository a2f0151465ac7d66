/*
 * Orders ADChangeElem objects by their when field using DateTimeMinValueComparer; arguments of any
 * other type fail the cast.
 */
using System.Collections.Generic;

public sealed class ChangeElemComparer : System.Collections.IComparer
{
    public int Compare(object a, object b)
    {
        var one = (PrivaLio.DataBase.AD.ADChangeElem)a;

        var two = (PrivaLio.DataBase.AD.ADChangeElem)b;

        var result =  (new DateTimeMinValueComparer()).Compare((one).when, (two).when);

        return result;
    }
}
