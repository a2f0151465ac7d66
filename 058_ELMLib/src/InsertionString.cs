using System;

namespace ELMLib
{
    /// <summary>
    /// Contains string that will be inserted to resource DLL inside Ellavan.ELM.Service
    /// </summary>
     [Serializable]
    public struct InsertionString
    {
        /// <summary>
        /// Position of this string among the message's insertion parameters.
        /// </summary>
        public int Index;
        public string String;

        public InsertionString(string str, int index)
        {
            this.String = str;
            this.Index = index;
        }
    }
}
