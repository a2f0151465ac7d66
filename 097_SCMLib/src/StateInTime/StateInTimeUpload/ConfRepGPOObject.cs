/*
 * Top level of the uploaded group policy data: one object tied to a session and an item,
 * identified by name and GUID, and holding a list of folders. Folders hold setting rows, which
 * together form a three-level tree. All members start null and are plain stored values with no
 * validation.
 */
using System.Collections.Generic;


namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepGPOObject : IConfRepGPOObject
    {
        private IConfRepSession _IConfRepSession;
        private IConfRepItem _IConfRepItem;
        private string _ObjectName;
        private string _ObjectGUID;
        /// <summary>
        /// Null until assigned. The setter keeps the caller's list by reference, so later changes
        /// to that list show through GPOFolders.
        /// </summary>
        private List<IConfRepGPOFolder> _IConfRepGPOFolder;

        #region IConfRepGPOObject Members

        public IConfRepSession Session
        {
            get
            {
                return _IConfRepSession;
            }
            set
            {
                _IConfRepSession = value;
            }
        }

        public IConfRepItem Item
        {
            get
            {
                return _IConfRepItem;
            }
            set
            {
                _IConfRepItem = value;
            }
        }

        public string ObjectName
        {
            get
            {
                return _ObjectName;
            }
            set
            {
                _ObjectName = value;
            }
        }

        public string ObjectGUID
        {
            get
            {
                return _ObjectGUID;
            }
            set
            {
                _ObjectGUID = value;
            }
        }

        public List<IConfRepGPOFolder> GPOFolders
        {
            get
            {
                return _IConfRepGPOFolder;
            }
            set
            {
                _IConfRepGPOFolder = value;
            }
        }

        #endregion
    }
}
