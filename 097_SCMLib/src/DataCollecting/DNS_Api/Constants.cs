namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// Keys of the values of a DNS record as the snapshot stores them (texts not shipped, each its own
    /// name), and the separators of a record's text.
    /// </summary>
    internal static class Constants
    {
        public const string AddressKey = "AddressKey";
        public const string AlgorithmKey = "AlgorithmKey";
        public const string AtmAddressKey = "AtmAddressKey";
        public const string CacheTimeoutKey = "CacheTimeoutKey";
        public const string DhcIdKey = "DhcIdKey";
        public const string DigestKey = "DigestKey";
        public const string DigestTypeKey = "DigestTypeKey";
        public const string ExchangeKey = "ExchangeKey";
        public const string ExpireKey = "ExpireKey";
        public const string ExtraDataKey = "ExtraDataKey";
        public const string FirstPartKey = "FirstPartKey";
        public const string FlagsKey = "FlagsKey";
        public const string FormatKey = "FormatKey";
        public const string FullNameKey = "FullNameKey";
        public const string FullTextKey = "FullTextKey";
        public const string ItemSeparator = "ItemSeparator";
        public const string KeyTagKey = "KeyTagKey";
        public const string KeyTypeKey = "KeyTypeKey";
        public const string LabelsKey = "LabelsKey";
        public const string LocalFlagKey = "LocalFlagKey";
        public const string LookupTimeoutKey = "LookupTimeoutKey";
        public const string MappingFlagKey = "MappingFlagKey";
        public const string MinimumTtlKey = "MinimumTtlKey";
        public const string NameKey = "NameKey";
        public const string NameTypeKey = "NameTypeKey";
        public const string NextNameKey = "NextNameKey";
        public const string NodeSeparator = ".";
        public const string OrderKey = "OrderKey";
        public const string OriginalTtlKey = "OriginalTtlKey";
        public const string PortKey = "PortKey";
        public const string PreferenceKey = "PreferenceKey";
        public const string PrimaryServerKey = "PrimaryServerKey";
        public const string PriorityKey = "PriorityKey";
        public const string ProtocolKey = "ProtocolKey";
        public const string PublicKeyKey = "PublicKeyKey";
        public const string RawDataKey = "RawDataKey";
        public const string RecordSeparator = "\\";
        public const string RecordSeparatorFormat = "RecordSeparatorFormat";
        public const string RefreshKey = "RefreshKey";
        public const string RegularExpressionKey = "RegularExpressionKey";
        public const string ReplacementKey = "ReplacementKey";
        public const string ResponsiblePartyKey = "ResponsiblePartyKey";
        public const string ResultDomainKey = "ResultDomainKey";
        public const string RetryKey = "RetryKey";
        public const string ScopeFlagKey = "ScopeFlagKey";
        public const string SecondPartKey = "SecondPartKey";
        public const string SerialNumberKey = "SerialNumberKey";
        public const string ServiceKey = "ServiceKey";
        public const string ServicesKey = "ServicesKey";
        public const string SignatureExpirationKey = "SignatureExpirationKey";
        public const string SignatureInceptionKey = "SignatureInceptionKey";
        public const string SignatureKey = "SignatureKey";
        public const string SignerNameKey = "SignerNameKey";
        public const string TargetKey = "TargetKey";
        public const string TextKey = "TextKey";
        public const string TtlKey = "TtlKey";
        public const string TypeCountKey = "TypeCountKey";
        public const string TypeCoveredKey = "TypeCoveredKey";
        public const string TypeKey = "TypeKey";
        public const string TypeSeparator = ",";
        public const string TypesKey = "TypesKey";
        public const string ValueKey = "ValueKey";
        public const string WeightKey = "WeightKey";
        public const string WinsServerCountKey = "WinsServerCountKey";
        public const string WinsServersKey = "WinsServersKey";
        public const string WksAddressKey = "WksAddressKey";
        public const string ZoneKey = "ZoneKey";
    }
}
