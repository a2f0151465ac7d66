using System.Collections.Generic;

namespace sessioninterfaces
{
    public interface IChangeReporterSessionProvider
    {
        #region Methods

        /// <summary>
        /// Must be called before Sessions or Status are read.
        /// </summary>
        void Initialize(string strRepositaryPath, string strManagedObject, eSessionProvider pt);
        /// <summary>
        /// Takes the same repository path and managed object that Initialize receives.
        /// </summary>
        void DeleteSession(string repositoryPath, string managedObject, IChangeReporterSession session);

        #endregion Methods

        #region Properties
        List<IChangeReporterSession> Sessions { get; }
        ProviderInitStatus Status { get;}
        #endregion Properties
    }
}
