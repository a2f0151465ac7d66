using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using ELMLib.Helpers;
using PrivaLio;

namespace EventManager
{
    /// <summary>
    /// Item which contains description of one control point.
    /// </summary>
    public class Item
    {
        public Item(string computer, DateTime dateTime)
        {
            Computer = computer;
            DateTime = dateTime;
        }

        /// <summary>
        /// Monitoring server name.
        /// </summary>
        public string Computer;

        /// <summary>
        /// Date and time of the last alert.
        /// </summary>
        public DateTime DateTime;
    }

    /// <summary>
    /// Provides methods to save/load control points.
    /// </summary>
    public static class LastTimeAlertKeeper
    {
        /// <summary>
        /// Saves list of items. 
        /// </summary>  
        /// <param name="data">New data / updated dictionary.</param>
        /// <param name="oldData">Old data.</param>
        /// <param name="path">Task full name.</param>             
        public static void Save(
            Dictionary<string, DateTime> data,
            Dictionary<string, DateTime> oldData,
            string path
            )
        {
            //  Convert a dictionary entries to the object list.  
            var localItemList = new List<Item>(data.Count);

            foreach (var item in oldData)
            {
                if (!data.ContainsKey(item.Key))
                {
                    localItemList.Add(new Item(item.Key, item.Value));
                }
            }

            foreach (var item in data)
            {
                localItemList.Add(new Item(item.Key, item.Value));
            }
            //  Create mutex and wait for read possibility.  
            bool createdNew;
            // The mutex is named after the folder with backslashes turned into slashes, so Save
            // and Load on one path share it.
            var mutex = RegistryHelper.CreateMutex(true, path.Replace('\\', '/'),
                out createdNew);

            try
            {
                // The mutex is requested as owned; only when it already existed is it waited for,
                // and is held until the finally block.
                if (!createdNew)  //  If we didn't create new mutex.  
                {   
                    mutex.WaitOne();  //  Wait for object signalization.  
                }

                string xml = XmlUtility.Obj2XmlStr(localItemList);

                // Creates the folder on first save; nothing happens if it already exists.
                Directory.CreateDirectory(path);

                XmlUtility.WriteToFile(xml, Path.Combine(path, "LastTimeAlert.xml"));
            }
            catch
            {
                Trace.TraceWarning(Path.Combine(path, "LastTimeAlert.xml") + " could not be saved.");
            }
            finally
            {
                mutex.ReleaseMutex();  //  Issue object signal.  
            }       
        }

        /// <summary>
        /// Loads list of computers.  
        /// </summary>  
        /// <param name="path">Path to XML.</param>  
        /// <returns>Last alert time for each computer.</returns>
        public static Dictionary<string, DateTime> Load(
            string path
            )
        {
            var dictionary = new Dictionary<string, DateTime>();         

            //  Create mutex and wait for read possibility.  
            bool createdNew;
            var mutex = RegistryHelper.CreateMutex(true, path.Replace('\\', '/'), out createdNew);

            try
            {
                if (!createdNew)
                {
                    mutex.WaitOne();  //  Wait for object signalization.  
                }
                string contents;

                if (!File.Exists(Path.Combine(path, "LastTimeAlert.xml")))
                {   
                    return dictionary;
                }
                contents = File.ReadAllText(Path.Combine(path, "LastTimeAlert.xml"));                             

                List<Item> localItemList 
                    = XmlUtility.XmlStr2Obj<List<Item>>(contents); 
                dictionary = new Dictionary<string, DateTime>(localItemList.Count);
                foreach (Item item in localItemList)
                {
                    // A computer listed twice makes Add throw; the catch then returns the partly
                    // filled dictionary.
                    dictionary.Add(item.Computer, item.DateTime);
                }
            }
            catch
            {
                Trace.TraceWarning(Path.Combine(path, "LastTimeAlert.xml") + " could not be read.");
            }
            finally
            {
                mutex.ReleaseMutex();  //  Issue object signal.  
            }
            return dictionary;
        }
    }
}
