/*
 * Loads and saves objects wrapped in a versioned envelope. On load, the envelope's recorded type
 * name picks the payload serializer. If no envelope is read, the whole source is tried with the
 * provider's legacy serializer instead. The result then goes through Convert, which reports
 * through isConverted whether the stored type differed from T. Saving always writes the payload
 * with the provider's current serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{
    public class ConfigHelper
    {
        public static T LoadFromFile<T>(string path, IDataSerializerProvider dsp)
        {
            bool dummy;
            return LoadFromFile<T>(path, out dummy, dsp);
        }

        public static T LoadFromFile<T>(string path, out bool isConverted, IDataSerializerProvider dsp, bool throwIfExcp = false)
        {
            var config = Config.ReadConfig(path, throwIfExcp);
            object data = null;
            if (config != null)
            {
                // DataType holds the name that the save methods wrote with GetType().ToString(),
                // so Type.GetType turns it back into the key for the serializer lookup.
                data = config.ReadData(dsp.GetSerializerByType(Type.GetType(config.DataType)), throwIfExcp);
            }
            else if (dsp.LegacySerializer != null)
            {
                // A null envelope is taken to mean the file predates the envelope format, so the
                // whole file is read as a bare legacy document.
                data = XmlHelper.LoadFromXml(path, dsp.LegacySerializer, throwIfExcp);
            }
            return Convert<T>(data, out isConverted);
        }

        public static T LoadFromStream<T>(Stream stream, IDataSerializerProvider dsp)
        {
            bool dummy;
            return LoadFromStream<T>(stream, out dummy, dsp);
        }

        public static T LoadFromStream<T>(Stream stream, out bool isConverted, IDataSerializerProvider dsp, bool throwIfExcp = false)
        {
            var config = Config.ReadConfig(stream, throwIfExcp);
            object data = null;
            if (config != null)
            {
                data = config.ReadData(dsp.GetSerializerByType(Type.GetType(config.DataType)), throwIfExcp);
            }
            else if (dsp.LegacySerializer != null)
            {
                data = XmlHelper.LoadXmlFromStream(stream, dsp.LegacySerializer, throwIfExcp);
            }
            return Convert<T>(data, out isConverted);
        }

        public static T Convert<T>(object data, out bool isConverted)
        {
            T res;
            // This is false for null, so null data goes down the conversion path and is reported
            // as converted.
            if (data is T)
            {
                isConverted = false;
                res = (T)data;
            }
            else
            {
                isConverted = true;
                // An instance is needed because the recursive Convert below is an instance method.
                ConfigHelper acs = new ConfigHelper();
                res = (T)acs.Convert(data, typeof(T));
            }
            return res;
        }

        public static bool SaveToFile<T>(T obj, IDataSerializerProvider dsp, uint version, string fullFileName)
        {
            bool res;
            var config = new Config();
            config.Data = config.WriteData(obj, dsp.CurrentSerializer);
            config.DataType = obj.GetType().ToString();
            config.Version = version;
            // Only the write is guarded; an error while serializing the payload above still
            // propagates to the caller.
            try
            {
                Config.WriteConfig(config, fullFileName);
                res = true;
            }
            catch
            {
                res = false;
            }
            return res;
        }

        public static bool SaveToStream<T>(T obj, IDataSerializerProvider dsp, uint version, Stream stream)
        {
            bool res;
            var config = new Config();
            config.Data = config.WriteData(obj, dsp.CurrentSerializer);
            config.DataType = obj.GetType().ToString();
            config.Version = version;
            try
            {
                Config.WriteConfig(config, stream);
                res = true;
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }

        public object Convert(object obj, Type resultingType)
        {
            // Passing true allows a non-public parameterless constructor. The instance is created
            // before the null check, so the constructor runs even for null input.
            var resObj = Activator.CreateInstance(resultingType, true);
            if(obj == null)
                return null;

            var level0 = resObj as IConverter;
            // A target that is not an IConverter gets a fresh default instance, and the input data
            // is dropped.
            if (level0 == null)
                return resObj;

            if (level0.CanConvertFrom().Contains(obj.GetType()))
            {
                resObj = level0.ConvertFrom(obj);
                return resObj;
            }

            // The input is chained through intermediate versions. For example, if V3 converts from
            // V2 and V2 from V1, a V1 object is first converted to V2 by recursion, and
            // V3.ConvertFrom then takes that V2. The first non-null result ends the search.
            foreach (Type type in level0.CanConvertFrom())
            {
                resObj = Convert(obj, type);
                if (resObj != null)
                {
                    resObj = level0.ConvertFrom(resObj);
                    break;
                }
            }

            // An empty CanConvertFrom list leaves the bare new instance here.
            return resObj;
        }
    }

}
