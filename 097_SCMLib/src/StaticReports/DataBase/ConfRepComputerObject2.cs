/*
 * Extends the general configuration object with the name of the computer it belongs to, and adds
 * that name to the size estimate.
 */
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    internal class ConfRepComputerObject2 : ConfRepObject2, IConfRepComputerObject, IConfRepObject2, IConfRepObject
    {
        /// <summary>
        /// Every value goes through the property setters. objectName and objectPath are encoded to
        /// UTF-8 there, so they must not be null. ObjectId is not set and stays 0.
        /// </summary>
        public ConfRepComputerObject2(ConfRepSession session, ConfRepItem item, string objectType, string objectName, string objectGUID, string objectPath, string objectSid, string computerName, bool hidden)
        {
            Session = session;
            Item = item;
            ObjectType = objectType;
            ObjectName = objectName;
            ObjectGUID = objectGUID;
            ObjectPath = objectPath;
            ObjectSid = objectSid;
            ComputerName = computerName;
            Hidden = hidden;
        }

        public string ComputerName
        {
            get
            {
                return this.computerName;
            }
            set
            {
                this.computerName = value;
            }
        }

        /// <summary>
        /// Counts two bytes per character of the computer name on top of the base size. For
        /// example, "SRV01" adds 10.
        /// </summary>
        public override int Size
        {
            get
            {
                if (this.computerName != null)
                {
                    return base.Size + 2 * this.computerName.Length;
                }
                return base.Size;
            }
        }

        private string computerName;
    }
}
