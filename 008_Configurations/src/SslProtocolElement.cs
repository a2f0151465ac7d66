/// <summary>
/// Represents the SSL/TLS protocol settings element.
/// </summary>
public sealed class SslProtocolElement : System.Configuration.ConfigurationElement
{
    /// <summary>
    /// Initializes an instance of the <see cref="SslProtocolElement" /> class.
    /// </summary>
	public SslProtocolElement(int sslProtocolMask)
    {
        SslProtocolMask = sslProtocolMask;
    }

    /// <summary>
    /// Gets or sets the mask of the enabled SSL/TLS protocols.
    /// </summary>
    [System.Configuration.ConfigurationProperty("sslProtocolMask", DefaultValue = 0, IsRequired = false)]
    public int SslProtocolMask
    {
        get { return (int)this["sslProtocolMask"]; }
        set { this["sslProtocolMask"] = value; }
    }
}
