/*
 * Defines a custom configuration section with two optional child elements, errorsThrottling and
 * servicePointProperties. Each property reads and writes its element through the base class
 * indexer, using the same key as its attribute.
 */
namespace Ellavan.O365.Spa.App.Configurations
{
  using System.Configuration;

  /// <summary>
  /// Custom ConfigurationSection. Supports <code>servicePointProperties</code> element.
  /// </summary>
  public sealed class ConfigSectionHandler : ConfigurationSection
  {
    /// <summary>
    /// The attribute name must match the indexer key used in the getter and setter. A mismatch
    /// would read and write a different property.
    /// </summary>
    [ConfigurationProperty("errorsThrottling", IsRequired = false)]
    public ThrottlingConfigElement ErrorsThrottling
    {
      get
      {
        // Because the property is not required, the configuration system supplies a default
        // element instance when the element is absent, rather than null.
        return (ThrottlingConfigElement)this["errorsThrottling"];
      }
      set
      {
        this["errorsThrottling"] = value;
      }
    }

    /// <summary>
    /// Gets or sets service point properties.
    /// </summary>
    [ConfigurationProperty("servicePointProperties", IsRequired = false)]
    public SslProtocolElement ServicePointProperties
    {
      get
      {
        return (SslProtocolElement)this["servicePointProperties"];
      }

      set
      {
        this["servicePointProperties"] = value;
      }
    }
  }
}
