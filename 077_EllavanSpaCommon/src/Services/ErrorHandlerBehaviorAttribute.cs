using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Ellavan.Spa.Common.Services
{
    /// <summary>
    /// Create WCF service error handler which passes error handling
    /// to provided error handler object.
    /// It is customizable, because we can provide custom error handler.
    /// This class declared as sealed, because custom error handlers should not
    /// override how Error Handler will be added to WCF Service (see methods
    /// AddBindingParameters, ApplyDispatchBehavior and Validate).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ErrorHandlerBehaviorAttribute
        : Attribute, IErrorHandler, IServiceBehavior
    {
        #region Properties

        /// <summary>
        /// Gets error handler
        /// </summary>
        public ICustomErrorHandler ErrorHandler { get; private set; }

        /// <summary>
        /// Gets or sets default exception type
        /// </summary>
        public Type DefaultExceptionType { get; set; }

        /// <summary>
        /// Gets or sets service type
        /// </summary>
        private Type ServiceType { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates new instance of class
        /// </summary>
        /// <param name="errorHandler">Implementation of ICustomErrorHandler. Cannot be null.</param>
        public ErrorHandlerBehaviorAttribute(Type errorHandler)
        {
            // A null type also fails this check and ends in ArgumentException. The type needs a
            // public parameterless constructor for Activator.CreateInstance.
            if (!typeof(ICustomErrorHandler).IsAssignableFrom(errorHandler))
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture, 
                        "The type {0} does not provide required interface {1}.", 
                        errorHandler, 
                        typeof(ICustomErrorHandler).Name));
            }

            ErrorHandler = (ICustomErrorHandler)Activator.CreateInstance(errorHandler);
        }

        #endregion

        #region IErrorHandler interface implementation

        /// <summary>
        /// Calling of internal error handler handling error
        /// </summary>
        /// <returns>Result of internal error handler handling the error</returns>
        public bool HandleError(Exception error)
        {
            // The result is passed through unchanged, so the wrapped handler decides whether WCF
            // treats the error as handled.
            return ErrorHandler.HandleError(error);
        }

        /// <summary>
        /// Calling of internal error handler providing fault
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // ServiceType is only set once ApplyDispatchBehavior has run; until then the wrapped
            // handler receives null here.
            ErrorHandler.ProvideFault(ServiceType, DefaultExceptionType, error, version, ref fault);
        }

        #endregion

        #region IServiceBehavior interface implementation

        /// <summary>
        /// There is no interest in this stage, because we provide
        /// our error handler in the method ApplyDispatchBehavior
        /// </summary>
        public void AddBindingParameters(
            ServiceDescription serviceDescription, 
            ServiceHostBase serviceHostBase, 
            Collection<ServiceEndpoint> endpoints, 
            BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adding of this instance to error handler of channel dispatcher
        /// </summary>
        public void ApplyDispatchBehavior(
            ServiceDescription serviceDescription, 
            ServiceHostBase serviceHostBase)
        {
            if (serviceDescription == null)
            {
                throw new ArgumentNullException("serviceDescription");
            }

            if (serviceHostBase == null)
            {
                throw new ArgumentNullException("serviceHostBase");
            }

            // Stored on the attribute, so one attribute instance serves exactly one service type.
            ServiceType = serviceDescription.ServiceType;

            // The same instance is registered on every channel dispatcher, so all endpoints of the
            // host share one handler and one ServiceType. A dispatcher that is not a
            // ChannelDispatcher makes the cast throw InvalidCastException.
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = (ChannelDispatcher)channelDispatcherBase;
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        /// <summary>
        /// There is no interest in this stage, because we provide
        /// our error handler in the method ApplyDispatchBehavior
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Nothing to do
        }
        #endregion
    }
}
