using System;
using System.Collections.Generic;

namespace SCMLib.Storage
{
    /// <summary>
    /// Turns an item into one line of text and back.
    /// </summary>
    public interface ITextLineSerilaizer<T>
    {
        string Serialize(T item);
        T Deserialize(string line);
    }
}
