namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The snapshot record format CRVMObject reads, which was not shipped with the part. A record
    /// is "id\path\type\name=value\name=value...": fields end with DELIMETER followed by
    /// Contract.QAM.PathDelimiter, properties are split by DELIMETER and their name and value by
    /// NameValuePairDelimiter. The backslash and "=" follow the "\had_object_class=" entry that
    /// CRVMObject itself looks for; CRVMObject steps one character past a field end, so the path
    /// delimiter adds nothing to the backslash.
    /// </summary>
    public static class CRVMConstants
    {
        public const string DELIMETER = "\\";

        public const string NO_TYPE = "__NOTYPE__";
    }

    public static class Contract
    {
        public static class QAM
        {
            public const string PathDelimiter = "";

            public const string NameValuePairDelimiter = "=";
        }
    }
}
