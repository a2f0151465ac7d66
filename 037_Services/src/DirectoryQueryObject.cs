/*
 * Converts the values of a directory entry's properties into the CLR types that callers ask for.
 * GetProperty reads from the wrapped entry through ReadProperty, which hands the property's value
 * collection to ConvertPropertyValues. That method builds array target types element by element
 * with ConvertArray and sends every other type through ConvertValue.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using Ellavan.ALE.Services.API.Queries.Common;

partial class DirectoryQueryObject : IQueryObject
{
    private readonly string name;

    private DirectoryEntry entry;

    public DirectoryQueryObject(string name, DirectoryEntry entry)
    {
        this.name = name;
        this.entry = entry;
    }

    /// <summary>
    /// A null value yields default(T) and skips Convert.ChangeType, which would throw on it; for
    /// int the result is 0, and for string it is null.
    /// </summary>
    protected static T ConvertValue<T>(object value)
    {
        bool flag = value == null;
        T result;
        if (flag)
        {
            result = default(T);
        }
        else
        {
            Type typeFromHandle = typeof(T);
            result = (T) Convert.ChangeType(value, typeFromHandle);
        }

        return result;
    }

    /// <summary>
    /// arrayType must be an array type. Each element is converted to its element type, so for int[]
    /// the values "1" and "2" become {1, 2}, and a value that cannot convert throws.
    /// </summary>
    protected static T ConvertArray<T>(Type arrayType, object[] values)
    {
        Type elementType = arrayType.GetElementType();
        Array array = Array.CreateInstance(elementType, values.Length);
        for (int i = 0; i < values.Length; i = checked(i + 1))
        {
            array.SetValue(Convert.ChangeType(values[i], elementType), i);
        }

        return (T) ((object) array);
    }

    protected static T ReadProperty<T>(string propertyName, DirectoryEntry directoryEntry) =>
        ConvertPropertyValues<T>(directoryEntry.Properties[propertyName]);

    protected virtual T GetProperty<T>(string propertyName) => ReadProperty<T>(propertyName, this.entry);

    private static T ConvertPropertyValues<T>(PropertyValueCollection values)
    {
        Type typeFromHandle = typeof(T);
        T result;
        if (!typeof(T).IsArray)
        {
            result = ConvertValue<T>((values == null) ? null : values.Value);
        }
        else
        {
            // OfType drops null entries, so the array can be shorter than the collection.
            object[] items = Enumerable.ToArray<object>(Enumerable.OfType<object>(values));
            result = ConvertArray<T>(typeFromHandle, items);
        }

        return result;
    }
}
