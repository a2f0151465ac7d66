/*
 * Sets up logging once per process by routing Common.Logging to NLog and adding a debug-output
 * target and a SharePoint log target. The static constructor runs Init before any member is used.
 * Init keeps any existing NLog configuration, adds both targets with one shared layout, installs
 * the configuration and sets the Common.Logging adapter. Failures are only written with
 * OutputDebugString. Loggers are then handed out through the adapter, either by an explicit type
 * or by the calling class found on the stack.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Logging;
using NLog.Config;
using NLog.Targets;
using Ellavan.Spa.Common;
using Ellavan.SharePoint.Diagnostics;
using LogManager = Common.Logging.LogManager;
using Common.Logging.NLog;

namespace Ellavan.SharePoint.Audit
{
    /// <summary>
    /// Provides a log manager for SharePoint objects.
    /// </summary>
    internal class SharePointLogManager : ILoggerFactory {

        /// <summary>
        /// True only when Init finished without an exception escaping.
        /// </summary>
        static bool init;

        static SharePointLogManager() {
            init = Init();
        }

        static bool Init() {
            try {
                Utils.OutputDebugString( "Initialize common logging configuration." );

                // Starting from the existing configuration keeps targets and rules that are
                // already loaded.
                var config = NLog.LogManager.Configuration ?? new LoggingConfiguration();

                // Each entry gets a timestamp, the logger name and the message, and full exception
                // text is appended only when an exception is attached.
                AddTargets( config, "${longdate} ${logger} ${message} ${onexception:Details\\: ${exception:format=tostring}}" );

                NLog.LogManager.Configuration = config;

                // An empty settings collection gives the NLog adapter its defaults, and from here
                // on Common.Logging calls go to NLog.
                LogManager.Adapter = new NLogLoggerFactoryAdapter( new System.Collections.Specialized.NameValueCollection() );
                Utils.OutputDebugString( "Common logging configuration was sucessfully updated." );
            } catch( Exception e ) {
                Utils.OutputDebugString( "Cannot initailize SharePoint Log system. Details: " + e.ToString() );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each helper catches its own exceptions, so a failure with one target still lets the
        /// other be added and Init still report success.
        /// </summary>
        static void AddTargets( LoggingConfiguration config, string layout ) {
            AddOutputDebugStringTarget( config, layout );
            AddSharePointTarget( config, layout );
        }

        static void AddOutputDebugStringTarget( LoggingConfiguration config, string layout ) {
            try {
                // A target of this type that already exists is left alone, which keeps repeated
                // setup from adding duplicate output.
                if( config.ConfiguredNamedTargets.Any( i => i is OutputDebugStringTarget ) )
                    return;

                var debugTarget = new OutputDebugStringTarget
                {
                    Layout = layout,
                };
                config.AddTarget( "SharePointLog", debugTarget );

                // The "*" pattern at Trace level sends every logger's messages at all levels to
                // this target.
                var rule = new LoggingRule( "*", NLog.LogLevel.Trace, debugTarget );
                config.LoggingRules.Add( rule );

                Utils.OutputDebugString( "OutputDebugStringTarget sucessfully added to configuration." );
            } catch( Exception e ) {
                Utils.OutputDebugString( String.Format( CultureInfo.InvariantCulture, "Cannot initialize OutputDebugStringTarget. Details: {0}", e.ToString() ) );
            }
        }

        static void AddSharePointTarget( LoggingConfiguration config, string layout ) {
            try {
                if( config.ConfiguredNamedTargets.Any( i => i is Ellavan.SharePoint.Diagnostics.NLog.SharePointLogTarget ) )
                    return;

                // The category name is resolved from SharePointCategoryId.Spa through
                // LoggingService.
                var target = new Ellavan.SharePoint.Diagnostics.NLog.SharePointLogTarget
                {
                    CategoryName = LoggingService.GetCategoryName( SharePointCategoryId.Spa ),
                    Layout = layout,
                };
                config.AddTarget( "SharePointLog", target );

                var rule = new LoggingRule( "*", NLog.LogLevel.Trace, target );
                config.LoggingRules.Add( rule );

                Utils.OutputDebugString( "SharePointLogTarget sucessfully added to configuration." );
            } catch( Exception e ) {
                Utils.OutputDebugString( String.Format( CultureInfo.InvariantCulture, "Cannot initialize SharePointLogTarget. Details: {0}", e.ToString() ) );
            }
        }

        /// <summary>
        /// Creates a logger from the caller class name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger() {
            // Frame 1 is the immediate caller, and NoInlining keeps this method in its own frame;
            // for example, ServiceProvider's static field initializer gets a logger for
            // ServiceProvider.
            var frame = new System.Diagnostics.StackFrame( 1, false );
            return LogManager.Adapter.GetLogger( frame.GetMethod().DeclaringType );
        }

        /// <summary>
        /// Gets the default logger.
        /// </summary>
        public static ILog GetLogger2<T>() {
            return GetLogger2(typeof(T));
        }

        /// <summary>
        /// Gets the default logger.
        /// </summary>
        public static ILog GetLogger2( Type type ) {
            // Touching this class first runs the static constructor, so the adapter set by Init is
            // normally in place before this line.
            return LogManager.Adapter.GetLogger( type );
        }

        /// <summary>
        /// Gets the default logger.
        /// </summary>
        public ILog GetLogger<T>() {
            // The instance members that serve ILoggerFactory forward to the static methods, so
            // instance and static calls get the same loggers.
            return GetLogger2<T>();
        }

        public ILog GetLogger( Type type ) {
            return GetLogger2(type);
        }
    }
}
