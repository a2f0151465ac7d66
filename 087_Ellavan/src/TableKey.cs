/// <summary>
/// Key made of four strings (scope, name, kind and owner), each held in a private field behind a
/// get/set pair, with value equality for use in hashed collections. Equals compares all four parts
/// with a culture-invariant, case-insensitive comparer, so keys that differ only in letter case are
/// equal. GetHashCode XORs the same comparer's hashes so equal keys hash alike, and it throws if
/// any part is null. The == operator treats two nulls as equal and a null against a non-null as
/// unequal before calling Equals. Changing a part after a key is stored changes its hash, so
/// lookups then miss it.
/// </summary>
sealed class TableKey : System.IEquatable<TableKey>
    {
        private System.String strValue = null;
        private System.String strValueName = null;
        private System.String strValueType = null;
        private System.String strRowValue = null;
        private static readonly System.StringComparer ordinalIgnoreCase = System.StringComparer.InvariantCultureIgnoreCase;

        public System.String GetScope()
        {
            return strValue;
        }
        public void SetScope(System.String value)
        {
            strValue = value;
        }

        public System.String GetName()
        {
            return strValueName;
        }
        public void SetName(System.String value)
        {
            strValueName = value;
        }

        public System.String GetKind()
        {
            return strValueType;
        }

        public void SetKind(System.String value)
        {
            strValueType = value;
        }

        public System.String GetOwner()
        {
            return strRowValue;
        }
        public void SetOwner(System.String value)
        {
            strRowValue = value;
        }

        public override System.String ToString()
        {
            return "[" + GetScope() + "::" + GetName() + ResourceStrings2.GetString(-49806004) + GetKind() + "::" + GetOwner() + "]";
        }

        public bool Equals(TableKey rhs)
        {
            if (rhs == null)
                return false;
            return ordinalIgnoreCase.Equals(GetScope(), rhs.GetScope()) && ordinalIgnoreCase.Equals(GetName(), rhs.GetName()) && ordinalIgnoreCase.Equals(GetKind(), rhs.GetKind()) && ordinalIgnoreCase.Equals(GetOwner(), rhs.GetOwner());
        }

        public override bool Equals(System.Object rhs)
        {
            if (!(rhs is TableKey))
                return false;
            return Equals((TableKey)rhs);
        }

        public override int GetHashCode()
        {
            return ordinalIgnoreCase.GetHashCode(GetScope()) ^ ordinalIgnoreCase.GetHashCode(GetName()) ^ ordinalIgnoreCase.GetHashCode(GetKind()) ^ ordinalIgnoreCase.GetHashCode(GetOwner());
        }

        public static bool operator ==(TableKey lhs, TableKey rhs)
        {
            if (((System.Object)lhs == null) || ((System.Object)rhs == null))
                return System.Object.Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TableKey lhs, TableKey rhs)
        {
            return !(lhs == rhs);
        }
    }
