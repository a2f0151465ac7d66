/*
 * Holds one GPO object: its session, name, GUID and its folders, each folder carrying its own
 * setting rows. Without a constructor, GPOFolders stays null until a caller sets it.
 */
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepGPOObject : IConfRepGPOObject
    {
        IConfRepSession gpoSession;
        string csObjectGUID;
        string csObjectName;
        List<IConfRepGPOFolder> gpoListOfFolders;

        public IConfRepSession Session { get { return gpoSession; } set { gpoSession = value; } }
        public string ObjectName { get { return csObjectName; } set { csObjectName = value; } }
        public string ObjectGUID { get { return csObjectGUID; } set { csObjectGUID = value; } }
        public List<IConfRepGPOFolder> GPOFolders { get { return gpoListOfFolders; } set { gpoListOfFolders = value; } }
    }
}
