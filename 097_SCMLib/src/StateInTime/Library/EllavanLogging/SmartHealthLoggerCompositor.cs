/*
 * Sends each ISmartHealthLogger call on to a fixed array of loggers, calling them one after
 * another in array order.
 */
using System;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public class SmartHealthLoggerCompositor : ISmartHealthLogger
    {
        private readonly ISmartHealthLogger[] _components;

        /// <summary>
        /// The array is stored, not copied, so later changes to it by the caller change which
        /// loggers receive calls; an empty array makes every call do nothing.
        /// </summary>
        public SmartHealthLoggerCompositor( ISmartHealthLogger[] components )
        {
            if ( components == null )
            {
                throw new ArgumentNullException( @"Components" );
            }

            this._components = components;
        }

        #region Implementation of ISmartHealthLogger

        public void LogError( string error, IScopeInfo scopeInfo )
        {
            // An exception from one logger ends the loop, so loggers later in the array never
            // receive that entry.
            foreach ( var logger in this._components )
            {
                logger.LogError( error, scopeInfo );
            }
        }

        public void LogWarning( string warning, IScopeInfo scopeInfo )
        {
            foreach ( var logger in this._components )
            {
                logger.LogWarning( warning, scopeInfo );
            }
        }

        public void ResetStatus( IScopeInfo scopeInfo )
        {
            foreach ( var logger in this._components )
            {
                logger.ResetStatus( scopeInfo );
            }
        }

        #endregion
    }
}
