/*
 * Saves an object as a JSON file and loads it back, creating a new DataContractHelper on each
 * call.
 */
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common
{
    public static class JsonUtils
    {
        public static void SaveObject<T>(string fileName, T value, Encoding encoding)
            where T : class
        {
            // File.Create overwrites an existing file; the using block closes the file because the
            // helper's writer leaves the stream open.
            using (var stream = File.Create(fileName))
            {
                var jsonHelper = new DataContractHelper<T>(encoding);
                jsonHelper.SerializeToJson(stream, value);
            }
        }

        public static T LoadObject<T>(string fileName, Encoding encoding)
            where T : class
        {
            using (var stream = File.OpenRead(fileName))
            {
                var jsonHelper = new DataContractHelper<T>(encoding);
                return jsonHelper.DeserializeFromJson(stream);
            }
        }
    }
}
