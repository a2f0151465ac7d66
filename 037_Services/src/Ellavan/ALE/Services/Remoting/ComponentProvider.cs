/*
 * Fetches arrays of components of a requested type T from one computer. A local read goes in
 * process through a reader from the component reader factory; a remote read goes through
 * _remoteExecutor, which returns a serialized ComponentsTransferObject. GetComponents routes each
 * call: a computer that is not local always takes the remote path, and a local one reads in
 * process only when the relevant identity is current. The first remote call resolves
 * _remoteDirectory under a lock and later calls reuse it. Dispose removes that directory, so it
 * should follow the last remote call.
 */
using System;
using System.IO;

using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Remoting;

namespace Ellavan.ALE.Services.Remoting
{
    internal class ComponentProvider : IComponentProvider, IDisposable
    {
        private readonly ExaminingContext _context;
        private readonly Computer _computer;
        private readonly IComponentReaderFactory _componentReaderFactory;
        private readonly IRegistryValueReader _remoteExecutor;
        private readonly ISerializer _serializer;
        private readonly string _osDrive;
        private readonly IUserManager _userManager;
        private readonly IPathResolver _executorDeployer;
        /// <summary>
        /// Guards the one-time resolution of _remoteDirectory when several threads call
        /// GetComponents at once.
        /// </summary>
        private readonly object _syncRoot;
        /// <summary>
        /// Empty until the first remote call, then set once by EnsureExecutorIsDeployed and never
        /// reset, so Dispose does nothing if only in-process reads happened.
        /// </summary>
        private string _remoteDirectory;

        public ComponentProvider(ExaminingContext context, Computer computer, IRegistryValueReader remoteExecutor, IPathResolver executorDeployer,
                                 IComponentReaderFactory componentReaderFactory, ISerializer serializer, string osDrive, IUserManager userManager)
        {
            _context = context;
            _computer = computer;
            _componentReaderFactory = componentReaderFactory;
            _remoteExecutor = remoteExecutor;
            _executorDeployer = executorDeployer;
            _serializer = serializer;
            _osDrive = osDrive;
            _userManager = userManager;
            _syncRoot = new object();
        }

        public void Dispose()
        {
            if (!string.IsNullOrEmpty(_remoteDirectory))
            {
                // Removal runs under the context credentials, the same identity used when the path
                // was resolved.
                using (_userManager.ImpersonateIfNotCurrent(_context.Credentials))
                {
                    _executorDeployer.RemoveValue(_remoteDirectory);
                }                
            }
        }

        public T[] GetComponents<T>(int executionSessionId)
        {
            Logger.Debug($"Getting \"{typeof(T).Name.MakePluralIfRequired(0)}\" for computer \"{_computer.GetLogName()}\"...");

            // Passes a null argument, which makes both paths skip input: the reader comes from
            // Create<T>() and the remote read gets no serialized data.
            return GetComponents<T, object>(executionSessionId, null);
        }

        public T[] GetComponents<T, TArg>(int executionSessionId, TArg inputData) where TArg : class
        {
            if (_computer.IsLocal())
            {
                return GetComponentsFromLocalComputer<T, TArg>(executionSessionId, inputData);
            }
            return GetComponentsRemotely<T, TArg>(executionSessionId, inputData);
        }

        private T[] GetComponentsFromLocalComputer<T, TArg>(int executionSessionId, TArg inputData) where TArg : class
        {
            // Session id -1 and any other id are judged by different identities. For an id such as
            // 3 the client of the context must be current, while for -1 the user in the context
            // credentials must be. Otherwise the local computer is still queried the remote way.
            if (executionSessionId != -1)
            {
                if (_context.Client.IsCurrent)
                {
                    return GetComponentsByCorrespondingReader<T, TArg>(inputData);
                }
                return GetComponentsRemotely<T, TArg>(executionSessionId, inputData);
            }

            if (_context.Credentials.User.IsCurrent)
            {
                return GetComponentsByCorrespondingReader<T, TArg>(inputData);
            }
            return GetComponentsRemotely<T, TArg>(executionSessionId, inputData);
        }

        private void ValidateDataTransferObject<T>(ComponentsTransferObject<T> dataTransferObject)
        {
            // Checked before Error, so an unhandled error becomes UnexpectedBehaviorException even
            // when Error is also filled; the trace only goes to the debug log.
            if (dataTransferObject.IsUnhandledError)
            {
                Logger.Debug(dataTransferObject.ErrorTrace);
                throw new UnexpectedBehaviorException(dataTransferObject.Error);
            }
            
            if (!string.IsNullOrEmpty(dataTransferObject.Error))
            {
                Logger.Debug(dataTransferObject.ErrorTrace);
                throw new ServiceException(dataTransferObject.Error);
            }
        }		

		private T[] GetComponentsByCorrespondingReader<T, TArg>(TArg inputData) where TArg : class
		{
			ILocalComponentReader<T> componentReader = null;
			try
			{
				// A null input selects the parameterless factory method, and any non-null input is
				// handed to Create<T, TArg>.
				if (inputData == null)
				{
					componentReader = Utils.CreateUsingCastleFactory(() => _componentReaderFactory.Create<T>());
				}
				else
				{
					componentReader = Utils.CreateUsingCastleFactory(() => _componentReaderFactory.Create<T, TArg>(inputData));
				}

				return componentReader.GetComponents();
			}
			finally
			{
				// Runs whether the reader's GetComponents returns or throws, so each created
				// reader goes back to the factory.
				_componentReaderFactory.Release(componentReader);
			}
		}

        private T[] GetComponentsRemotely<T, TArg>(int userSessionId,  TArg inputData) where TArg: class
        {
            string serializedInputData = null;
            // Runs before the try block, so a ServiceException from resolving the directory
            // reaches the caller without the wrapping below.
            EnsureExecutorIsDeployed();
            var type = typeof (T);
            try
            {
                string receivedResult;
                if (inputData != null)
                {
                    // Input is serialized and passed along with typeof(TArg); without input, the
                    // shorter overload is called with no data.
                    serializedInputData = _serializer.Serialize(inputData);
                    receivedResult = _remoteExecutor.ReadRegistryValue(_context.Credentials, _computer, _remoteDirectory, type, userSessionId, serializedInputData, typeof(TArg));                    
                }
                else
                {
                    receivedResult = _remoteExecutor.ReadRegistryValue(_context.Credentials, _computer, _remoteDirectory, type, userSessionId);
                }

                // The reply is deserialized into ComponentsTransferObject<T>, and any error it
                // carries is turned into an exception before Components is returned.
                var result = _serializer.Deserialize<ComponentsTransferObject<T>>(receivedResult);

                ValidateDataTransferObject(result);

                return result.Components;
            }
            catch (ServiceException exception)
            {
                // Any ServiceException from the read, the deserialization or the validation is
                // rewrapped with resource string 15. That string is formatted with the type name
                // and the computer's log name, and the original is kept as the inner exception.
                throw new ServiceException(ErrorMessages.GetResourceString15().AsFormat(type.Name.MakePluralIfRequired(0), _computer.GetLogName()), exception);
            }            
        }

        private void EnsureExecutorIsDeployed()
        {
            lock (_syncRoot)
            {
                // Checked inside the lock, so only the first caller resolves the path and later
                // callers return at once.
                if (!string.IsNullOrEmpty(_remoteDirectory))
                {
                    return;
                }

                using (_userManager.ImpersonateIfNotCurrent(_context.Credentials))
                {
                    _remoteDirectory = _executorDeployer.ResolvePath(_computer, _osDrive);
                }
            }
        }
    }
}
