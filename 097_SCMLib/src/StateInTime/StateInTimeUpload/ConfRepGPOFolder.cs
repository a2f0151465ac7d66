/*
 * Describes one folder in an uploaded group policy object: its display and internal names, ten
 * numbered header strings and the list of setting rows it holds. The class is a plain data holder
 * with no checks, and every member starts as null until a caller assigns it. ConfRepGPOObject
 * gathers these folders in its GPOFolders list, and each folder in turn lists ConfRepGPOProperties
 * rows.
 */
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepGPOFolder : IConfRepGPOFolder
    {

        #region IConfRepGPOFolder Members

        /// <summary>
        /// Display and internal names are stored separately and are never compared or derived from
        /// each other here.
        /// </summary>
        private string folderName;
        public string FolderName
        {
            get
            {
                return folderName;
            }
            set
            {
                folderName = value;
            }
        }

        private string folderInternalName;
        public string FolderInternalName
        {
            get
            {
                return folderInternalName;
            }
            set
            {
                folderInternalName = value;
            }
        }

        /// <summary>
        /// Header0 to Header9 form ten independent slots, the same count as the Value0 to Value9
        /// slots on ConfRepGPOProperties, and nothing here requires them to be filled in order.
        /// </summary>
        private string _header0;
        public string Header0
        {
            get
            {
                return _header0;
            }
            set
            {
                _header0 = value;
            }
        }
        private string _header1;
        public string Header1
        {
            get
            {
                return _header1;
            }
            set
            {
                _header1 = value;
            }
        }
        private string _header2;
        public string Header2
        {
            get
            {
                return _header2;
            }
            set
            {
                _header2 = value;
            }
        }
        private string _header3;
        public string Header3
        {
            get
            {
                return _header3;
            }
            set
            {
                _header3 = value;
            }
        }
        private string _header4;
        public string Header4
        {
            get
            {
                return _header4;
            }
            set
            {
                _header4 = value;
            }
        }
        private string _header5;
        public string Header5
        {
            get
            {
                return _header5;
            }
            set
            {
                _header5 = value;
            }
        }
        private string _header6;
        public string Header6
        {
            get
            {
                return _header6;
            }
            set
            {
                _header6 = value;
            }
        }
        private string _header7;
        public string Header7
        {
            get
            {
                return _header7;
            }
            set
            {
                _header7 = value;
            }
        }
        private string _header8;
        public string Header8
        {
            get
            {
                return _header8;
            }
            set
            {
                _header8 = value;
            }
        }
        private string _header9;
        public string Header9
        {
            get
            {
                return _header9;
            }
            set
            {
                _header9 = value;
            }
        }

        /// <summary>
        /// The list starts null, so a caller must assign a list before adding rows, and the setter
        /// replaces the whole list by reference instead of copying it.
        /// </summary>
        private List<IConfRepGPOProperties> _IConfRepGPOProperties;
        public List<IConfRepGPOProperties> GPOProperties
        {
            get
            {
                return _IConfRepGPOProperties;
            }
            set
            {
                _IConfRepGPOProperties = value;
            }
        }
        #endregion
    }
}
