using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace PrivaLio.SharedMemory
{
    public class SharedMemoryClass
    {
        private Mutex mutex;
        private string _VariableName;
        private string fileExtention = ".ellavantg";

        public SharedMemoryClass()
        {
        }

        public SharedMemoryClass(string _variable_name)
        {
            _VariableName = _variable_name;
            string directory = GetPath();
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string alternativeDirectory = GetAlternativePath();
            if(!Directory.Exists(alternativeDirectory))
            {
                Directory.CreateDirectory(alternativeDirectory);
            }

            mutex = new Mutex(false, "SharedMemoryGlobalMutex" + _VariableName);
            MutexSecurity mutexSecurity = new MutexSecurity();
            var mutexAccessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(mutexAccessRule);
            mutex.SetAccessControl(mutexSecurity);

        }





        public static ProgressBarStyle GetPbStyle(string pbStyle)
        {
            if (pbStyle == ProgressBarStyle.Blocks.ToString())
            {
                return ProgressBarStyle.Blocks;
            }
            if (pbStyle == ProgressBarStyle.Marquee.ToString())
            {
                return ProgressBarStyle.Marquee;
            }
            if (pbStyle == ProgressBarStyle.Continuous.ToString())
            {
                return ProgressBarStyle.Continuous;
            }
            return ProgressBarStyle.Blocks;
        }


        private string GetPath()
        {
            return (System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Amishared\");
        }
        private string GetAlternativePath()
        {
            return Environment.GetEnvironmentVariables(System.EnvironmentVariableTarget.User)["APPDATA"].ToString() + @"\Amishared\";
        }

        private string GetFullFilePath(string objName)
        {
            var strObjectFile = XmlConvert.EncodeName(objName);

            return $"{GetPath()}{strObjectFile}{fileExtention}";
        }
        private string GetAlternativeFilePath(string objName)
        {
            var strObjectFile = XmlConvert.EncodeName(objName);

            return $"{GetAlternativePath()}{strObjectFile}{fileExtention}";
        }


        public void RemoveObject()
        {
            var fileName = GetFullFilePath(_VariableName);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            var alternativeFilePath = GetAlternativeFilePath(_VariableName);
            if (File.Exists(alternativeFilePath))
            {
                File.Delete(alternativeFilePath);
            }
        }
        public void BeginUsingShared_File()
        {
            var fileName = GetFullFilePath(_VariableName);
            var alternativeFilePath = GetAlternativeFilePath(_VariableName);
            try
            {
                string directory = GetPath();
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                string alternativeDirectory = GetAlternativePath();
                if (!Directory.Exists(alternativeDirectory))
                {
                    Directory.CreateDirectory(alternativeDirectory);
                }
                if (File.Exists(alternativeFilePath))
                {
                    File.Delete(alternativeFilePath);
                }

            }
            catch { }
        }
        public void WriteToSM(object obj)
        {
            var fileName = GetFullFilePath(_VariableName);
            var alternativeFilePath = GetAlternativeFilePath(_VariableName);
            try
            {
                mutex.WaitOne();
                var binaryFormatter = new BinaryFormatter();
                var ms = new MemoryStream();
                binaryFormatter.Serialize(ms , obj);
                var seriarilizedObj = ms.GetBuffer();
                File.WriteAllBytes(fileName, seriarilizedObj);
                File.WriteAllBytes(alternativeFilePath, seriarilizedObj);
            }
            catch { }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        public object ReadFromSM<T>()
        {
            object result = null;
            try
            {
                mutex.WaitOne();
                var fileName = GetFullFilePath(_VariableName);
                if (!File.Exists(fileName))
                {
                    return null;
                }
                var stream = new FileStream(fileName, FileMode.Open);
                try
                {
                    var bf = new BinaryFormatter();
                    result = (T) bf.Deserialize(stream);
                }
                catch
                {
                }
                finally
                {
                    stream.Close();
                }
            }
            catch { }
            finally { mutex.ReleaseMutex(); }
            return (T)result;
        }
    }
}
