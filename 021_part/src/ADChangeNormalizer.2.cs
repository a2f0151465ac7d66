/// <summary>The rest of ADChangeNormalizer: how a multi-valued attribute's values are joined.</summary>
public sealed partial class ADChangeNormalizer
{
    private const string MultiValueValueDelimiter = ";";
}
