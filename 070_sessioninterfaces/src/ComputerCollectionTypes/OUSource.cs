/*
 * Represents an Active Directory organizational unit as a computer source, keeping its name and a
 * computer type filter. Listing computers is handed to an ADContainerSource that receives the name
 * as its canonical name.
 */
using System;
using System.Collections.Generic;

using EllavanCommon;
using System.Windows.Forms;
using sessioninterfaces.Core;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public class OUSource : ADSource
    {
        public OUSource(string ouName, ComputerType type)
        {
            Name = ouName;
            ComputerType = type;
        }

        public override string ToStringEx()
        {
            string computerTypeString = ComputerTypeHelper.GetString(ComputerType);
            // The type text is added in parentheses only when the helper returns a non-empty
            // string. A name "Sales" with type text "Servers" gives "Sales (Servers)", and with no
            // type text just "Sales".
            return String.Format("{0}{1}", Name, String.IsNullOrEmpty(computerTypeString) ? string.Empty : String.Format(" ({0})", computerTypeString));
        }

        public override string SourceTypeName
        {
            get { return "Active Directory (Organizational unit)"; }
        }

        public override object Clone()
        {
            return new OUSource(Name, ComputerType);
        }

        public override List<string> GetComputers()
        {
            ADContainerSource source = new ADContainerSource();
            source.CanonicalName = Name;
            source.ComputerType = ComputerType;

            // Copies the container's result into a new list.
            return new List<string>(source.GetComputers());
        }
    }       
}
