/*
 * Exception for a scope item that cannot be found, carrying its GUID and server name. Server "s1"
 * and GUID "g" give "Scope item 's1' with GUID 'g' couldn't be found.", and a null argument shows
 * as empty text.
 */
namespace Ellavan.Vma.Common.Configurations
{
    using System;

    public class ScopeItemNotFoundException : Exception
    {
        #region Fields

        private readonly string _managedObjectGuid;

        private readonly string _serverName;

        #endregion

        #region Constructors and Destructors

        public ScopeItemNotFoundException(string managedObjectGuid, string serverName)
            : base(
                "Scope item '" + serverName + "' with GUID '" + managedObjectGuid + "' couldn't be found.")
        {
            this._serverName = serverName;
            this._managedObjectGuid = managedObjectGuid;
        }

        #endregion

        #region Public Properties

        public string ServerName
        {
            get
            {
                return this._serverName;
            }
        }

        public string ManagedObjectGuid
        {
            get
            {
                return this._managedObjectGuid;
            }
        }

        #endregion
    }
}
