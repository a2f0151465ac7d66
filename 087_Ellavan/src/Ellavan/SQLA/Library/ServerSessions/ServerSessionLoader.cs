/*
 * Reads and writes ServerSession files under one lock shared across the process. When loading
 * reports that a file's content changed, the file is saved back.
 */
using Ellavan.SQLA.Library.ConfigVersion;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.ServerSessions
{
    public class ServerSessionLoader
    {
        /// <summary>
        /// Load and save share this lock, so within the process a save never overlaps a load or
        /// another save.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// The two older ServerSession types are handed to ConfigHelper along with the current one.
        /// When the helper sets changed and returns a session, the file is saved straight back with
        /// version 2. The nested lock in SaveToFile is reentrant, so it does not block.
        /// </summary>
        public static ServerSession LoadFromFileAndUpdate(string path)
        {
            lock (locker)
            {
                bool changed = false;
                ServerSession ss = ConfigHelper.LoadFromFile<ServerSession>(path, out changed, typeof(SQLCRLib.ServerSessions.Version1.ServerSession), typeof(SQLCRLib.ServerSessions.Version0.ServerSession));
                if (!changed)
                    return ss;
                if (ss != null)
                    SaveToFile(ss, path);
                return ss;
            }
        }

        public static void SaveToFile(ServerSession ss, string path)
        {
            lock (locker)
            {
                ConfigHelper.SaveToFile(ss, 2u, path);
            }
        }
    }
}
