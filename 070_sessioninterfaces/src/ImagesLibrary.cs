/*
 * Process-wide static store of icon objects keyed by any object, shared by every caller.
 */
using System.Collections;
using System.Windows.Forms;
using System.Security;
using System.DirectoryServices;
using System.Management.Instrumentation;

namespace sessioninterfaces
{
    public class ImagesLibrary
    {
        public static Hashtable icons = new Hashtable();

        /// <summary>
        /// Hashtable.Add throws ArgumentException for a duplicate key, while GetValue returns null
        /// for a missing one.
        /// </summary>
        public static void Add(object key, object value) { icons.Add(key, value); }

        public static bool ContainsKey(object key) { return icons.ContainsKey(key); }

        public static object GetValue(object key)
        {
            object result = null;
            if (icons.ContainsKey(key))
                result = icons[key];
            return result;
        }
    }
}
