/*
 * Adds a computer name to ConfRepObject. The full constructor passes the six shared values to the
 * base and then sets ComputerName. The parameterless constructor sets it to String.Empty rather
 * than leaving it null.
 */
using System;
using PrivaLio.Xml;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepComputerObject : ConfRepObject, IConfRepComputerObject
    {
        string csComputerName;

        public ConfRepComputerObject(ConfRepSession adSession, string sObjectType, string sObjectName,
            string sObjectGUID, string sObjectPath, string sObjectSid, string sComputerName)
            : base(adSession, sObjectType, sObjectName, sObjectGUID,
            sObjectPath, sObjectSid)
        {
            this.ComputerName = sComputerName;
        }

        public ConfRepComputerObject()
        {
            this.ComputerName = String.Empty;
        }
        public string ComputerName { get { return csComputerName; } set { csComputerName = value; } }
    }
}
