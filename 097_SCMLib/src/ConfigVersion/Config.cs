/*
 * Stores one serialized object as an XML envelope made of its payload text, the payload's type
 * name and a version number. The static read and write methods move whole envelopes between files
 * or streams with one shared serializer. WriteData and ReadData turn the payload to and from text
 * with a serializer the caller supplies.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{
    [Serializable]
    public class Config
    {
        private uint _Version;
        private string _DataType;
        private string _Data;

        public uint Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }
        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// Built once and shared by all four envelope read and write methods; it handles only the
        /// envelope, never the payload type.
        /// </summary>
        private static readonly XmlSerializer configSerializer = new XmlSerializer(typeof(Config));

        public static Config ReadConfig(string fileName, bool throwIfExcp = false)
        {
            return SCMLib.XmlHelper.LoadFromXml<Config>(fileName, configSerializer, throwIfExcp);
        }

        public static Config ReadConfig(Stream stream, bool throwIfExcp = false)
        {
            return SCMLib.XmlHelper.LoadFromStream<Config>(stream, configSerializer, throwIfExcp);
        }

        public static void WriteConfig(Config config, string fileName)
        {
            XmlHelper.SaveToXml(config, configSerializer, fileName);
        }

        public static void WriteConfig(Config config, Stream stream)
        {
            XmlHelper.SaveToXml(config, configSerializer, stream);

        }

        /// <summary>
        /// Returns the text without storing it, so the caller must assign the result to Data
        /// itself, as ConfigHelper's save methods do.
        /// </summary>
        public string WriteData(object o, XmlSerializer xs)
        {
            return XmlHelper.XmlSerialize(o, xs);
        }

        /// <summary>
        /// Reads whatever Data currently holds, so Data must be set or loaded first, and xs must
        /// fit the type that wrote it.
        /// </summary>
        public object ReadData(XmlSerializer xs, bool throwIfExcp = false)
        {
            return XmlHelper.XmlStr2Obj(Data, xs, throwIfExcp);
        }

    }
}
