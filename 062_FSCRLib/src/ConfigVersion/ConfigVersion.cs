/*
 * Stores a settings object inside a versioned XML envelope and loads it back, converting older
 * object types into the one requested. SaveToFile serializes the object with the provider's
 * current serializer into Config.Data, records its type name and version, and writes the envelope.
 * LoadFromFile reads the envelope, picks a serializer from the recorded type name, deserializes
 * Data and passes the result to Convert<T>. When no envelope comes back, the whole file is read
 * with the provider's legacy serializer instead. Convert<T> returns objects that are already a T
 * unchanged and otherwise walks IConverter chains.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.Utils;
using FSCRLib;

namespace FSCRLib.ConfigVersion
{
	[Serializable]
	public class Config
	{
		uint version;
		string dataType;
		string data;

		/// <summary>
		/// A single serializer for the envelope type, shared by ReadConfig and both WriteConfig
		/// overloads.
		/// </summary>
		static XmlSerializer ase = new XmlSerializer(typeof(Config));

		public uint Version
		{
			get { return this.version; }
			set { this.version = value; }
		}

		public string DataType
		{
			get { return this.dataType; }
			set { this.dataType = value; }
		}

		public string Data
		{
			get { return this.data; }
			set { this.data = value; }
		}

		public object ReadData(XmlSerializer xs)
		{
			return Funcs.XmlStr2Obj(this.data, xs, true);
		}

		public static string WriteData(object o, XmlSerializer xs)
		{
			return Funcs.Obj2XmlStr(o, xs);
		}

		public static Config ReadConfig(string fileName)
		{
			return Funcs.LoadFromXml<Config>(fileName, ase);
		}

		public static string WriteConfig(Config config)
		{
			return Funcs.Obj2XmlStr(config, ase);
		}
		
		public static void WriteConfig(Config config, string fileName)
		{
			Funcs.SaveToXml(config, ase, fileName);
		}
	}

	public class ConfigHelper
	{
		/// <summary>
		/// resultingType needs a parameterless constructor, because an instance is created even
		/// when inValue is null. Example: V3 accepts only V2, V2 accepts V1, and the input is a V1.
		/// V1 is not in V3's list, so the loop calls Convert(V1, V2), which returns
		/// V2.ConvertFrom(input), and that V2 is then passed to V3's ConvertFrom. A type that does
		/// not implement IConverter comes back as a new default instance.
		/// </summary>
		public object Convert(object inValue, Type resultingType)
		{
			object retObj = Activator.CreateInstance(resultingType);

			if (inValue == null)
				return null;

			var converter = retObj as IConverter;

			if (converter != null)
			{
				if (converter.CanConvertFrom().Contains(inValue.GetType()))
				{
					retObj = converter.ConvertFrom(inValue);
				}
				else
				{
					// The first source type whose conversion yields non-null wins. If every
					// attempt yields null, retObj is left null.
					foreach (var t in converter.CanConvertFrom())
					{
						retObj = Convert(inValue, t);

						if (retObj != null)
						{
							retObj = converter.ConvertFrom(retObj);
							break;
						}
					}
				}				
			}

			return retObj;
		}

		public static T LoadFromFile<T>(string path, IDataSerializerProvider dsp)
		{
			bool converted;
			return LoadFromFile<T>(path, out converted, dsp);
		}

		public static T LoadFromFile<T>(string path, out bool isConverted, IDataSerializerProvider dsp)
		{
			if (dsp == null)
				throw new ArgumentNullException("dsp");

			object data = null;

			Config conf = Config.ReadConfig(path);

			// Type.GetType resolves the name that SaveToFile stored from Type.ToString, which is
			// namespace-qualified but has no assembly name.
			if (conf != null)
				data = conf.ReadData(dsp.GetSerializerByType(Type.GetType(conf.DataType)));
			else if (dsp.LegacySerializer != null)
				data = Funcs.LoadFromXml(path, dsp.LegacySerializer);
				
			return Convert<T>(data, out isConverted);
		}

		public static T Convert<T>(object data)
		{
			bool converted;
			return Convert<T>(data, out converted);
		}

		public static T Convert<T>(object data, out bool isConverted)
		{
			T obj = default(T);

			ConfigHelper ch = new ConfigHelper();

			// Null data is never a T, so it goes down the conversion path and reports isConverted
			// as true.
			if (data is T)
			{
				isConverted = false;
				obj = (T)data;
			} 
			else
			{
				isConverted = true;
				obj = (T)ch.Convert(data, typeof(T));
			}

			return obj;
		}

		public static bool SaveToFile<T>(T obj, IDataSerializerProvider dsp, uint version, string fullFileName)
		{
			if (dsp == null)
				throw new ArgumentNullException("dsp");

			// Only the file write is inside the try. Exceptions from serializing the object or
			// reading its type still reach the caller.
			Config cfg = new Config();
			cfg.Data = Config.WriteData(obj, dsp.CurrentSerializer);
			cfg.DataType = obj.GetType().ToString();
			cfg.Version = version;
			
			try
			{
				Config.WriteConfig(cfg, fullFileName);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
