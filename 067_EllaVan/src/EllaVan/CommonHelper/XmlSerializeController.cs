using System.IO;
using EllaVan.CommonHelper.IO;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Writes an object as XML text through the XmlSerializer.
    /// </summary>
    public static class XmlSerializeController<T>
    {
        public static string Save(T obj)
        {
            using (var stream = new MemoryStream())
            {
                new XmlObjectSerializer<T>().Serialize(stream, obj);
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
