namespace Ellavan.Vma.Common.Configurations
{
    using System;

    /// <summary>
    ///     The managed object not found exception.
    /// </summary>
    public class ManagedObjectNotFoundException : Exception
    {
        #region Fields

        /// <summary>
        ///     The _managed object guid.
        /// </summary>
        private readonly string _managedObjectGuid;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ManagedObjectNotFoundException" /> class.
        /// </summary>
        /// <param name="managedObjectGuid">
        ///     The managed object guid.
        /// </param>
        public ManagedObjectNotFoundException(string managedObjectGuid)
            : base("Managed Object with GUID '" + managedObjectGuid + "' couldn't be found.")
        {
            // Keeps the raw GUID so handlers can read it without parsing the message.
            _managedObjectGuid = managedObjectGuid;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the managed object guid.
        /// </summary>
        public string ManagedObjectGuid
        {
            get
            {
                return _managedObjectGuid;
            }
        }

        #endregion
    }
}
