/*
 * A serializable pair of name and type strings, set by the constructor and reassignable through
 * the properties with no validation.
 */
using System;

namespace sessioninterfaces
{
    [Serializable]
    public class LicensedItem
    {
        String _name;
        String _type;

        public LicensedItem(String name, String type)
        {
            this._name = name; this._type = type;
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
