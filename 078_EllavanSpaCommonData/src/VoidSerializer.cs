using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
  /// <summary>
  /// Utility class for usign VoidType-based dataset object.
  /// </summary>
  /// <remarks>Anyhow, it really does not serialize anything.</remarks>
  public class VoidSerializer : IObjectSerializer<VoidType>
  {
    #region IObjectSerializer implementation
    /// <summary>
    /// Writes nothing and reads nothing, so every record is the default VoidType and uses no bytes
    /// in the stream unless separators are enabled.
    /// </summary>
    public void Serialize(Stream stream, Encoding encoding, VoidType value)
    {
    }

    public VoidType Deserialize(Stream stream, Encoding encoding)
    {
      VoidType value = default(VoidType);
      return value;
    }
    #endregion
  }
}
