using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.SQLA.Common
{
    public static class HelpFuncs
    {
        /// <summary>
        /// A copy of a serializable object that shares nothing with it.
        /// </summary>
        public static T DeepCopy<T>(T item)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, item);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    public static class SqlHelper
    {
        /// <summary>
        /// The column's value, or default(T) for DBNull.
        /// </summary>
        public static T GetValue<T>(System.Data.IDataRecord record, string column)
        {
            object value = record[column];
            return value == null || value is System.DBNull ? default(T) : (T)value;
        }
    }

    public static class ConstFileNames
    {
        /// <summary>
        /// The queue of DML audit entries read from a server and not yet saved.
        /// </summary>
        public const string AuditFileName = "DmlAuditQueue.dat";
    }
}
