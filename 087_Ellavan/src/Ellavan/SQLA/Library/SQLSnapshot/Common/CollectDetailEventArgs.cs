using System;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common
{
    /// <summary>
    /// Класс аргументов события собираемой детали
    /// </summary>
    public class CollectDetailEventArgs : EventArgs
    {
        /// <summary>
        /// Детали
        /// </summary>
        public Detail Detail
        {
            // A plain holder with no check; the handler gets whatever Detail was set, even null.
            get { return detail; }
            set { detail = value; }
        }

        /// <summary>
        /// Детали
        /// </summary>
        private Detail detail;
    }
}
