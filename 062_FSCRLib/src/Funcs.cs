/*
 * Gathers static helpers for path building, registry lookups, XML and binary serialization,
 * directory copying, edition detection and invariant-culture formatting. Most path work goes
 * through the Combine overloads, including the data folder, registry key, volumes-map file names
 * and directory copies. XML loading runs LoadFromXml, then the file read, then XmlStr2Obj, where
 * the throwException flag decides whether a read or parse failure propagates or yields the default
 * value. Saving goes through Obj2XmlStr and XmlUtility.WriteToFile. Binary helpers round-trip
 * objects through in-memory streams, and the only shared state is the machine name cached by
 * MachineName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Management;
using System.Web;
using System.Web.UI;

using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

using FSCRLib.Agent;
using FSCRLib.ApplicationLoading;
using FSCRLib.EventsDatabase;
using FSCRLib.ManagedObjects;
using FSCRLib.ObjectsQuota;
using FSCRLib.VolumeManagement;

using PrivaLio;
using PrivaLio.MapPath;
using PrivaLio.Native;
using PrivaLio.RegisterStore;
using PrivaLio.WMI;
using System.Drawing;

namespace FSCRLib
{
    /// <summary>
    /// Holds no instance state; the one mutable static is the machine-name cache, which is written
    /// without locking, so concurrent first reads may each compute it.
    /// </summary>
    public static class Funcs
    {
        /// <summary>
        /// Despite the name, the bytes come from DataContractSerializer, which writes XML rather
        /// than a BinaryFormatter stream. Read them back with BinaryDeserialize2, not
        /// BinaryDeserialize.
        /// </summary>
        public static byte[] BinarySerialize2(object inData)
        {
            byte[] returnData = null;

            if(inData == null)
            {
                return null;
            }

            // PreserveObjectReferences writes shared and cyclic references once with ids, so
            // object graphs with cycles can be written instead of recursing endlessly.
            DataContractSerializerSettings settings = new DataContractSerializerSettings {
                SerializeReadOnlyTypes = true, 
                PreserveObjectReferences = true
            };

            using (MemoryStream ms = new MemoryStream())
            {
                // The serializer is built for the runtime type of inData, so the reader must later
                // be given that same type.
                new DataContractSerializer(inData.GetType(), settings).WriteObject(ms, inData);
                returnData = ms.ToArray();
            }

            return returnData;
        }

        /// <summary>
        /// dataType must match the root type that BinarySerialize2 wrote, or ReadObject throws.
        /// Null data returns null without touching the serializer.
        /// </summary>
        public static object BinaryDeserialize2(Type dataType, byte[] data)
        {
            object returnValue = null;

            if (data == null)
            {
                return null;
            }

            DataContractSerializerSettings settings = new DataContractSerializerSettings {
                SerializeReadOnlyTypes = true
            };

            using (MemoryStream ms = new MemoryStream(data))
            {
                returnValue = new DataContractSerializer(dataType, settings).ReadObject(ms);
            }

            return returnValue;
        }


        //---------------------------------------------------
        public static string GetXmlPath(EditionType edition)
        {
            // The full edition keeps data under the common application data folder, in a vendor
            // folder, then Globals.ProductCode, then Data. Any other edition uses a Data folder
            // beside this library's assembly.
            return
                    edition == EditionType.FullEdition ?
                        Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellavan", Globals.ProductCode, "Data") :
                        Combine(FscrLibDirectory, "Data");
        }

        //----------------------------------------------------
        public static string GetProductRegistryKey(string productCode)
        {
            // Produces the registry vendor path with the product code appended as a subkey, joined
            // with the platform directory separator.
            return Combine(FSCRLib.Properties.TechnicalResources.registryVendorPath, new string[]{productCode});
        }

        // ---------------------------------------------------
        public static object GetRegistryKeyValue(string registryKey)
        {
            object returnValue = null;

            // REG KEYS
            string keyName = Combine(FSCRLib.Properties.TechnicalResources.registryVendorPath, new string[] { FSCRLib.Properties.TechnicalResources.PRODUCT_CODE });

    

            RegistryKey reg = null;
            // Any failure, such as missing access rights, is swallowed, so callers cannot tell it
            // apart from a missing key or value; both yield null.
            try
            {
                reg = Registry.LocalMachine.OpenSubKey(keyName);
                if (reg != null)
                {
                    returnValue = reg.GetValue(registryKey);
                }
            }
            catch
            { 
            }

            return returnValue;
        }


        // ---------------------------------------------------
        public static bool NeedRemoveFscrDumps()
        {
            object returnValue = Funcs.GetRegistryKeyValue(FSCRLib.Properties.TechnicalResources.STR_REMOVE_FSCR_DUMPS);
            // The unboxing cast requires a DWORD value; a value stored as a string or another type
            // makes it throw InvalidCastException. Only exactly 1 turns removal on.
            return returnValue != null && (int)returnValue == 1;
        }

        //---------------------------------------------------
        public static string GetChangesName(EditionType edition)
        {

            return FSCRLib.Properties.TechnicalResources.STR_SAVE_PATH_FOLDER;
        }


        //-----------------------------------------------|
        static string m_cachedMachineName;
        /// <summary>
        /// Resolves the fully qualified local name once and caches it. If ServerHelper.LocalFqdn
        /// leaves the cache null, the next read tries again.
        /// </summary>
        public static string MachineName
        {
            get 
            {
                if (m_cachedMachineName != null)
                {
                    return m_cachedMachineName;
                }
                // The lookup runs inside HangingMethodWrapper because resolving the FQDN can
                // block. The delegate writes the cache directly instead of returning a value.
                Executable hangedMethod = new Executable(() => {
                    m_cachedMachineName = FSCRLib.ServerAnalysis.ServerHelper.LocalFqdn;
                });

                HangingMethodWrapper hangCheck = new HangingMethodWrapper(hangedMethod, 30u);
                try
                {
                    hangCheck.Execute();
                }
                catch(Exception exc)
                {
                    Tracer.TraceFormatInfo("Get LocalFqdn failed: {0}", exc);
                    // On any exception from the wrapped call, falls back to the NetBIOS-style name
                    // from Environment and caches it, so later reads do not retry the FQDN.
                    m_cachedMachineName = Environment.MachineName;
                }



                return m_cachedMachineName; 
            }
        }

        //-----------------------------------------;
        public static string Combine(
            string s1, params string[] ss)
        {
            // Uses the platform separator, for example a backslash on Windows, so Combine("C:\\a",
            // "b", "c") gives "C:\\a\\b\\c".
            return Funcs.Combine(Path.DirectorySeparatorChar, s1, ss);
        }

        // -
        public static string Combine(char separator, string s1, string s2)
        {
            // A null or empty side is dropped rather than producing a doubled or leading
            // separator. Combine('/', "", "x") returns "x", and two empty strings give the second
            // argument back.
            if (String.IsNullOrEmpty(s1))
            {
                return s2;
            }
            if (String.IsNullOrEmpty(s2))
            {
                return s1;
            }

            // All trailing separators of s1 and all leading ones of s2 are trimmed before exactly
            // one separator is inserted, so "C:\\a\\\\" plus "\\b" becomes "C:\\a\\b".
            return s1.TrimEnd(separator) + separator + s2.TrimStart(separator);
        }


        // -
        public static string Combine(
            char separator, string s1, params string[] ss)
        {
            // Only the array itself is checked; null or empty elements are skipped by the
            // two-string overload.
            if (ss == null)
            {
                throw new ArgumentNullException("13A35093-F30A-4b8d-A841-1F1EFB976E26");
            }

            string result = s1;

            // Folds left to right: ("a", ["b", "", "c"]) goes to "a\\b", stays "a\\b", then
            // becomes "a\\b\\c". Each call binds to the two-string overload, not back to this one.
            foreach (string s2 in ss)
            {
                result = Funcs.Combine(separator, result, s2);
            }

            return result;
        }

        //---------------------------------------------------
        public static string RemoveTrailingSlash(string s)
        {
            // Defaults to a backslash, unlike Combine, which uses Path.DirectorySeparatorChar.
            return RemoveTrailingSlash(s, '\\');
        }

        //---------------------------------------------------
        public static string RemoveTrailingSlash(string s, char separator)
        {
            if (s != null)
            {
                // Strips every trailing separator, so "C:\\data\\\\" becomes "C:\\data"; a root
                // such as "C:\\" becomes "C:".
                return s.TrimEnd(separator);
            }
            else
            {
                return null;
            }
        }


        //---------------------------------------------------
        public static IEnumerable<string> RemoveTrailingSlash(IEnumerable<string> list)
        {
            if (list == null)
            {
                return null;
            }

            // Builds a new list, so the source sequence is enumerated once and left unchanged.
            // Null items stay null in the result.
            var returnList = new List<string>();
            foreach (string item in list)
            {
                returnList.Add(Funcs.RemoveTrailingSlash(item));
            }

            return returnList;
        }

        //---------------------------------------------------
        public static Bitmap CreateTriangleBitmap()
        {
            // Draws a small black down-pointing triangle on a 12x4 transparent bitmap. The caller
            // owns the returned bitmap and must dispose it.
            Bitmap bm = null;
            Graphics gr = null;


            try
            {
                // The polygon spans x 0 to 6 and y 0 to 3, so it occupies only the left part of
                // the 12-pixel-wide image.
                bm = new Bitmap(12, 4);

                gr = Graphics.FromImage(bm);
                gr.PageUnit = GraphicsUnit.Pixel;
                // Antialiasing is off so the three-pixel-tall triangle keeps hard edges and no
                // grey fringe.
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                System.Drawing.Point[] points = 
                { 
                    new System.Drawing.Point(0, 0), 
                    new System.Drawing.Point(6, 0), 
                    new System.Drawing.Point(3, 3) 
                };

                gr.FillPolygon(Brushes.Black, points);
            }
            catch
            {
                // On failure the half-built bitmap is disposed before rethrowing, since no caller
                // will receive it. On success only the Graphics is released, in the finally block.
                if (bm != null)
                {
                    bm.Dispose();
                }

                throw;
            }
            finally
            {
                if (gr != null)
                {
                    gr.Dispose();
                }
            }

            return bm;
        }

        //-----------------------------------------------------
        public static T LoadFromXml<T>(string fileName)
        {
            // Throws on a missing file or invalid XML; use the throwException overload to get
            // default(T) instead.
            return LoadFromXml<T>(fileName, true);
        }

        //-----------------------------------------------------
        public static T LoadFromXml<T>(string fileName, bool throwException)
        {
            // Builds a new XmlSerializer per call; XmlSerializer caches generated assemblies only
            // for the (Type) and (Type, Type[]) constructors.
            return LoadFromXml<T>(fileName, new XmlSerializer(typeof(T)), throwException);
        }

        //-----------------------------------------------------
        public static T LoadFromXml<T>(string fileName, params Type[] types)
        {
            // The extra types let the serializer handle derived types that appear in place of
            // declared base-type members.
            return LoadFromXml<T>(fileName, new XmlSerializer(typeof(T), types));
        }

        //-----------------------------------------------------
        public static T LoadFromXml<T>(string fileName, XmlSerializer xs)
        {
            return LoadFromXml<T>(fileName, xs, true);
        }

        //-----------------------------------------------------
        public static T LoadFromXml<T>(string fileName, XmlSerializer xs, bool throwException)
        {
            // When the read fails and throwException is false, xml stays null. XmlStr2Obj then
            // fails inside its own try and also returns default(T), so a missing file and bad
            // content look the same.
            string xml = null;
            try
            {
                xml = File.ReadAllText(fileName);
            }
            catch
            {
                if(throwException)
                    throw;
            }
            return XmlStr2Obj<T>(xml, xs, throwException);
        }

        //-----------------------------------------------------
        public static object LoadFromXml(string fileName, Type dataType, params Type[] extraTypes)
        {
            // Goes through the generic path with T as object, so the result is whatever root type
            // dataType describes.
            return LoadFromXml<object>(fileName, new XmlSerializer(dataType, extraTypes), true);
        }

        //-----------------------------------------------------
        public static object LoadFromXml(string fileName, XmlSerializer xs)
        {
            return LoadFromXml<object>(fileName, xs, true);
        }

        //-----------------------------------------------------
        public static void SaveToXml(object inData, string fileName)
        {
            XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(inData), fileName);    
        }

        //-----------------------------------------------------
        public static void SaveToXml(object inData, string fileName, params Type[] types)
        {
            // The XmlSerializer is built from the runtime type of inData, so derived instances
            // serialize with their own members.
            XmlUtility.WriteToFile(Funcs.Obj2XmlStr(inData, types), fileName);
        }

        //-----------------------------------------------------
        public static void SaveToXml(object inData, XmlSerializer xs, string fileName)
        {
            XmlUtility.WriteToFile(Funcs.Obj2XmlStr(inData, xs), fileName);
        }

        //---------------------------------------------------
        public static string Obj2XmlStr(object inData, XmlSerializer xs)
        {
            // The output is built in a StringWriter, whose encoding is UTF-16, so the XML
            // declaration names utf-16 even if the text is later written to a file in another
            // encoding.
            if (xs == null)
            {
                throw new ArgumentNullException("xs");
            }

            StringBuilder sb = new StringBuilder();
            using (StringWriter textWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                xs.Serialize(textWriter, inData);
            }
            return sb.ToString();
        }
        //---------------------------------------------------
        public static string Obj2XmlStr(object inData, XmlSerializer xs, XmlWriterSettings xws)
        {
            if (xs == null)
            {
                throw new ArgumentNullException("xs");
            }

            StringBuilder sb = new StringBuilder();
            // xws controls indentation, the declaration and encoding text. The serialized text is
            // read from the StringBuilder after Serialize returns.
            XmlWriter xw = XmlWriter.Create(sb, xws);

            xs.Serialize(xw, inData);
            string xml = sb.ToString();

            return xml;
        }

        //-----------------------------------------------------
        public static string Obj2XmlStr(object inData, params Type[] types)
        {
            // Null is rejected here because the runtime type is needed to build the serializer.
            if (inData == null)
            {
                throw new ArgumentNullException("CA6C4840-54DB-413e-A341-120BEFDF89DC");
            }
            XmlSerializer xs = new XmlSerializer(inData.GetType(), types);

            return Funcs.Obj2XmlStr(inData, xs);
        }

        //-----------------------------------------------------
        public static T XmlStr2Obj<T>(string xml, XmlSerializer xs, bool throwException)
        {
            // Only the serializer is validated up front; a null xml string surfaces as an
            // exception from StringReader, handled like any other parse failure.
            if (xs == null)
            {
                throw new ArgumentNullException("xs");
            }

            T returnObject = default(T);

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // CheckCharacters off lets the reader accept characters outside the XML character
                // range, for example control characters written as character references, instead
                // of failing.
                settings.CheckCharacters = false;
                XmlReader xr = XmlReader.Create(new StringReader(xml), settings);
                using (xr)
                {
                    returnObject = (T)xs.Deserialize(xr);
                }
            }
            catch
            {
                // With throwException false, any failure, including a type mismatch in the cast,
                // returns default(T): null for reference types and zero or false for value types.
                if (throwException)
                {
                    throw;
                }
            }

            return returnObject;
        }

        //-----------------------------------------------------
        public static T XmlStr2Obj<T>(string xml, XmlSerializer xs)
        {
            return Funcs.XmlStr2Obj<T>(xml, xs, true);
        }

        //-----------------------------------------------------
        public static T XmlStr2Obj<T>(string xml, params Type[] types)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T), types);
            return Funcs.XmlStr2Obj<T>(xml, xs, true);
            
        }

        //-----------------------------------------------------
        public static object XmlStr2Obj(string xml, Type dataType, params Type[] extraTypes)
        {
            XmlSerializer xs = new XmlSerializer(dataType, extraTypes);
          
            return Funcs.XmlStr2Obj(xml, xs, true);
        }

        //-----------------------------------------------------
        public static object XmlStr2Obj(string xml, XmlSerializer xs, bool throwException)
        {
            if (xs == null)
            {
                throw new ArgumentNullException("xs");
            }

            object returnObject = null;
            // An empty string is treated as no data and returns null without invoking the reader;
            // a null string still goes through the try block.
            if (xml == string.Empty)
            {
                returnObject = null;
            }
            else
            {
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.CheckCharacters = false;
                    using (XmlReader xr = XmlReader.Create(new StringReader(xml), settings))
                    {
                        returnObject = xs.Deserialize(xr);
                    }
                }
                catch
                {
                    if (throwException)
                    {
                        throw;
                    }
                }
            }

            return returnObject;
        }

        //-------------
        public static string ReplaceCI(string strInput, string strToken, string strReplaceWith, int count)
        {
            // Replaces at most count occurrences of strToken, matching ordinally and ignoring
            // case. A count of zero or less returns the input unchanged.
            string sOutput = strInput;

            for (int ind = 0, i = 0; ind < sOutput.Length && i < count; i++)
            {
                // Searching resumes after the inserted text. ReplaceCI("aXbxc", "x", "yy", 5)
                // first gives "ayybxc" with the search resuming at 3, then "ayybyyc" resuming at
                // 6; nothing further is found, so a replacement containing the token is never
                // reprocessed.
                int indx = sOutput.IndexOf(strToken, ind, StringComparison.OrdinalIgnoreCase);
                if (indx == -1)
                {
                    break;
                }

                sOutput = sOutput.Remove(indx, strToken.Length).Insert(indx, strReplaceWith);
                ind = indx + strReplaceWith.Length;
            }

            return sOutput;
        }


        /// <summary>
        /// Clones by serializing to memory and reading back, so every object in the graph must be
        /// marked serializable or Serialize throws. Null input returns default(T).
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            T returnObj = default(T);

            if ((object)obj == null)
            {
                return default(T);
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Simple assembly format records assembly names without the version, so the
                // read-back resolves against the currently loaded assemblies.
                BinaryFormatter binaryFormatter = new BinaryFormatter
                {
                    AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                    TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.XsdString
                };

                binaryFormatter.Serialize(memoryStream, obj);
                // Rewinding is required; otherwise Deserialize would start at the end of the
                // just-written data.
                memoryStream.Position = 0;

                returnObj = (T)binaryFormatter.Deserialize(memoryStream);
                
            }

            return returnObj;
        }

        public static object DeepCopy(object inData)
        {
            return Funcs.DeepCopy<object>(inData);
        }

        /// <summary>
        /// Null input returns null rather than serializing a null graph. The bytes are a
        /// BinaryFormatter stream for the BinaryDeserialize overloads.
        /// </summary>
        public static byte[] BinarySerialize(object inData)
        {
            byte[] returnData = null;

            if (inData == null)
            {
                return null;
            }
            
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();

                bf.Serialize(ms, inData);
                returnData = ms.ToArray();
            }

            return returnData;
        }

        /// <summary>
        /// Lets the caller supply a formatter with its own surrogate selector, binder or format
        /// settings. The matching BinaryDeserialize overload should use equivalent settings.
        /// </summary>
        public static byte[] BinarySerialize(BinaryFormatter formatter, object inData)
        {
            byte[] returnData = null;

            if (inData == null)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                formatter.Serialize(ms, inData);
                returnData = ms.ToArray();
            }

            return returnData;
        }


        public static T BinaryDeserialize<T>(byte[] data)
        {

            // Null data gives default(T); otherwise the result is cast to T, which throws
            // InvalidCastException if the stored root type differs.
            return data == null ? default(T) :
                Funcs.BinaryDeserialize<T>(data, 0, data.Length);
        }

        public static T BinaryDeserialize<T>(byte[] data, int offset, int count)
        {
            return data == null ?
                default(T) :
                (T)Funcs.BinaryDeserialize(new BinaryFormatter(), data, 0, data.Length);
        }

        public static object BinaryDeserialize(byte[] data)
        {
            return data == null ?
                null : Funcs.BinaryDeserialize(new BinaryFormatter(), data, 0, data.Length);
        }

        public static object BinaryDeserialize(BinaryFormatter formatter, byte[] data)
        {
            return data == null ?
                null : Funcs.BinaryDeserialize(formatter, data, 0, data.Length);
        }

        public static object BinaryDeserialize(
            BinaryFormatter formatter, byte[] data, int offset, int count)
        {
            object returnValue = null;

            if (data == null)
            {
                return null;
            }
            
            // Copies the bytes into a fresh stream and rewinds to position 0 so the formatter
            // reads from the start of the serialized graph.
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(data, 0, data.Length);
                ms.Position = 0;

                returnValue = formatter.Deserialize(ms);
            }

            return returnValue;
        }

        public static string XmlSerialize(object inData)
        {
            // Binds to the params Type[] overload with no extra types, so inData must not be null.
            return Funcs.Obj2XmlStr(inData); 
        }

        public static string XmlSerialize(object inData, XmlSerializer xs)
        {
            return Funcs.Obj2XmlStr(inData, xs);
        }

        public static T XmlDeserialize<T>(string data)
        {
            return Funcs.XmlStr2Obj<T>(data); 
        }

        public static T XmlDeserialize<T>(string data, XmlSerializer xs)
        {
            return Funcs.XmlStr2Obj<T>(data, xs);
        }



        //--------------------------------------------
        public static string ProcessDirectory
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                // Directory of the running executable's main module, which can differ from
                // FscrLibDirectory when the library is loaded by another host.
                return Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName;
            }
        }

        public static string FscrLibDirectory
        {
            get
            {
                // Directory holding this library's assembly; GetEdition and GetXmlPath use it to
                // find sibling files.
                return Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
            }
        }

        /// <summary>
        /// Return exact representation (correct letter case) of "path"
        /// that is already known to exist.  If path casing is not correct
        /// the function returns the correct path.
        /// </summary>
        /// <param name="path">has to exist and reference a directory</param>
        /// <returns></returns>
        public static string GetPathWithNameCaseInfo(string path)
        {
            // Trailing backslashes are removed so GetFileName returns the last segment, not an
            // empty string. Only that last segment comes back with its stored casing:
            // "c:\\data\\REPORTS\\" yields "c:\\data\\Reports". If nothing matches, indexing [0]
            // throws IndexOutOfRangeException.
            path = path.TrimEnd('\\');
            return Directory.GetFileSystemEntries(
                Directory.GetParent(path).FullName,
                Path.GetFileName(path)
                )[0];
        }

        public static string ProcessFileName
        {
            get
            {
                // Returns only the executable's name without directory or extension, for example
                // "service" for "C:\\app\\service.exe".
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    return Path.GetFileNameWithoutExtension(currentProcess.MainModule.FileName);
                }
            }
        }

        public static FileVersionInfo FileVersion
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                // Reads the Win32 version resource of this assembly's file. It can differ from the
                // assembly Version property below.
                return FileVersionInfo.GetVersionInfo(
                    Assembly.GetExecutingAssembly().Location);
            }
        }

        public static Version Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Climbs the parent chain recursively until an existing ancestor is found, then creates
        /// each missing level on the way back. An existing path returns at once.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                return;
            }

            string parent = Directory.GetParent(path).FullName;
            if (!Directory.Exists(parent))
            {
                Funcs.CreateDirectory(parent);
            }
            Directory.CreateDirectory(path);
        }


        public static void CopyDirectory(string source, string destination)
        {
            // Copies source as a named subfolder of destination: CopyDirectory("C:\\a\\logs",
            // "D:\\b") fills "D:\\b\\logs". Existing files there are overwritten, and extra files
            // are left in place.
            string sd = Funcs.Combine(destination, new DirectoryInfo(source).Name);
            if (!Directory.Exists(sd))
            {
                Directory.CreateDirectory(sd);
            }

            foreach (string file in Directory.GetFiles(source))
            {
                string fileName = Funcs.Combine(sd, Path.GetFileName(file));
                File.Copy(file, fileName, true);
            }

            foreach (string subDirectory in Directory.GetDirectories(source))
            {
                // Each subdirectory recurses with the newly made folder as its destination,
                // rebuilding the tree one level deeper each time.
                Funcs.CopyDirectory(subDirectory, sd);
            }
        }

        /// <summary>
        /// Unlike CopyDirectory, files land directly in destination, which must already exist for
        /// File.Copy to succeed. Subfolders are still copied as named subfolders.
        /// </summary>
        public static void CopyDirectoryContent(string source, string destination)
        {
            foreach (string file in Directory.GetFiles(source))
            {
                string fileName = Path.GetFileName(file);
                string combineName = Funcs.Combine(destination, fileName);
                File.Copy(file, combineName, true);
            }

            foreach (string subDirectory in Directory.GetDirectories(source))
            {
                Funcs.CopyDirectory(subDirectory, destination);
            }
        }    

        //------------------------------------------------
        internal static EditionType GetEdition()
        {
            // The edition is decided by whether FsaFull.dll sits beside this library, not by any
            // licence data.
            string programDir = Funcs.FscrLibDirectory ?? Funcs.ProcessDirectory;

            if (File.Exists(Funcs.Combine(programDir, "FsaFull.dll")))
            {
                return EditionType.FullEdition;
            }
            else
            {
                return EditionType.FreeEdition;
            }
        }

        /// <summary>
        /// A missing value, or any value other than 0 or 1, gives the full edition. A value not
        /// stored as a DWORD makes the unboxing cast throw.
        /// </summary>
        internal static EditionType GetEditionFromRegistry()
        {
            object o = Funcs.GetRegistryKeyValue(FSCRLib.Properties.TechnicalResources.IfvRegisrtryKey);
            EditionType edition = EditionType.FullEdition;

            if (o != null)
            {
                int value = (int)o;

                if (value == 0)
                {
                    edition = EditionType.FreeEdition;
                }

                if (value == 1)
                {
                    edition = EditionType.FullEdition;
                }
            }

            return edition;
        }

        //------------------------------------------------------
        /// <summary>
        /// path - path to config directory, there's expected to exist "volumesmap.xml" file.
        /// </summary>
        /// <returns></returns>
        public static VolumesMap LoadVolumesMap(string path)
        {
            VolumesMap returnValue = null;
            // The file name is fixed, not per server. A missing file raises FileNotFoundException
            // with the resource message rather than returning null.
            string fileName = Funcs.Combine(path, "VolumesMap.xml");
            if (File.Exists(fileName))
            {
                returnValue = Funcs.LoadFromXml<VolumesMap>(fileName);
            }
            else
            {
                throw new FileNotFoundException(Funcs.Formatter(Properties.Resources.FileNotExist, fileName));
            }

            return returnValue;
        }


        //------------------------------------------------------
        public static VolumesMap LoadVolumesMap(string path, string serverName)
        {
            VolumesMap returnValue = null;
            // Builds the same per-server name that SaveVolumesMap writes, for example
            // "VolumesMap_srv01.xml", so the pair round-trips. The server name is inserted as
            // given.
            string fileName = Funcs.Combine(path, 
                Funcs.Formatter("VolumesMap_{0}.xml", serverName));

            if (File.Exists(fileName))
            {
                returnValue = Funcs.LoadFromXml<VolumesMap>(fileName);
            }
            else
            {
                throw new FileNotFoundException(Funcs.Formatter(Properties.Resources.FileNotExist, fileName));
            }

            return returnValue;
        }


        //-----------------------------------------------------
        public static void SaveVolumesMap(string path, string serverName, VolumesMap volumesMap)
        {
            // A null map writes nothing, so an existing file for that server is kept.
            if(volumesMap == null)   {
                return;
            }

            string fileName = Funcs.Combine(path, Funcs.Formatter("VolumesMap_{0}.xml", serverName));
            SaveToXml(volumesMap, fileName);
        }

        //--------------------------------------------------------
        public static string MoIdToString(Guid moId)
        {
            // "D" format gives 36 characters with hyphens, for example
            // "0f8fad5b-d9cb-469f-a165-70867728950e".
            return moId.ToString("D").ToLowerInvariant();
        }

        //--------------------------------------------------------
        public static string MoIdToString2(Guid moId)
        {
            // "N" format gives the same 32 hex digits with no hyphens, for example
            // "0f8fad5bd9cb469fa16570867728950e".
            return moId.ToString("N").ToLowerInvariant();
        }

        //======================
        
        public static string UnescapeString(string str)
        {
            // Null and empty strings are returned as they are, without calling AD_Utils.
            return string.IsNullOrEmpty(str) ?
                str : AD_Utils.UnescapeString(str);
        }

        //-----------------
        public static string EscapeString(string str)
        {
            // Defaults to escaping slashes as well.
            return Funcs.EscapeString(str, true);
        }
        
        //-
        public static string EscapeString(string str, bool escapeSlash)
        {
            return string.IsNullOrEmpty(str) ?
                str : AD_Utils.EscapeString(str, escapeSlash);
        }

        //-------------------------------------------------------
        public static bool HasAnyOfBits<T>(T value, params T[] bits)
        {
            // An empty bits array gives a mask of 0, so the result is false. Negative values or
            // bits make Convert.ToUInt64 throw OverflowException.
            if (bits == null)
            {
                throw new ArgumentNullException("26CC7CDE-7B52-40BD-925D-586E69683C16");
            }

            ulong bitsToCheck = 0;

            foreach (T bit in bits)
            {
                // ORs every candidate into one mask. For value 5 (binary 101) and bits 2 and 4,
                // the mask is 6 (110), and 5 AND 6 is 4, which is not zero, so the result is true.
                bitsToCheck |= Convert.ToUInt64(bit, CultureInfo.InvariantCulture);
            }

            return (Convert.ToUInt64(value, CultureInfo.InvariantCulture) & bitsToCheck) != 0;
        }

        /// <summary>
        /// this method is made to simplify work with Strings.Formatter()
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public static string Formatter(string format, params object[] arg)
        {
           // Invariant culture keeps output stable across machines: "{0:N1}" with 1234.5 gives
           // "1,234.5" regardless of the current locale.
           return CultureFormatter(CultureInfo.InvariantCulture, format, arg);
        }

        public static string CultureFormatter(IFormatProvider formatProvider, string format, params object[] arg)
        {
            return string.Format(formatProvider, format, arg);
        }

        public static string CurrentCultureFormatter(string format, params object[] arg)
        {
            // For user-facing text; with a German culture, "{0:N1}" and 1234.5 gives "1.234,5".
            return CultureFormatter(CultureInfo.CurrentCulture, format, arg);
        }

        public static bool NativeFlushFile(Microsoft.Win32.SafeHandles.SafeFileHandle handle)
        {
            // Asks the OS to write the handle's buffered data to disk; the result is true when the
            // native call reports success.
            return FSCRLib.Agent.NativeMethods.FlushFileBuffers(handle);
        }

        /// <summary>
        /// Copies from the input's current position until Read returns 0. Neither stream is
        /// rewound, flushed or closed. A bufferSize of 0 copies nothing, because a zero-length Read
        /// returns 0 at once.
        /// </summary>
        public static void CopyStream(Stream input, Stream output, int bufferSize)
        {
            byte[] buffer = new Byte[bufferSize];
            while (true)
            {
                int length = input.Read(buffer, 0, buffer.Length);

                if (length == 0)
                {
                    break;
                }
                // Only the bytes actually read are written, since Read may return fewer than the
                // buffer size before the end of the stream.
                output.Write(buffer, 0, length);
            }
        }
    }


}
