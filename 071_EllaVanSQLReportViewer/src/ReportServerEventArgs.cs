/*
 * Event data describing one Reporting Services catalog item: its name, its path, the report source
 * it came from and its item type. All four are set once in the constructor and exposed only
 * through read-only properties.
 */
using System;
using Microsoft.SqlServer.ReportingServices2005;

namespace EllaVan.SQLReportViewer
{
    public class ReportServerEventArgs : EventArgs
    {
        private string _itemPath;
        private string _itemName;
        private ReportSource _source;
        private ItemTypeEnum _type;

        /// <summary>
        /// The argument order puts name before path, though the fields are assigned with path
        /// first.
        /// </summary>
        public ReportServerEventArgs(string itemName, string itemPath, ReportSource source, ItemTypeEnum type)
        {
            _itemPath = itemPath;
            _itemName = itemName;
            _source = source;
            _type = type;
        }

        public string ItemPath
        {
            get
            {
                return _itemPath;
            }
        }

        public string ItemName
        {
            get
            {
                return _itemName;
            }
        }

        public ReportSource Source
        {
            get
            {
                return _source;
            }
        }

        public ItemTypeEnum Type
        {
            get
            {
                return _type;
            }
        }
    }
}
