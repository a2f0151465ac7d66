/*
 * Logger factory over Common.Logging: the static init field runs Init, which resets LogManager to
 * read configuration via WebConfigurationReader, and every lookup, static or instance, ends in
 * LogManager.Adapter.GetLogger.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web.Configuration;
using Common.Logging;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
  public class WebLogManager : ILoggerFactory
  {
    static bool init = Init();

    static bool Init()
    {
      LogManager.Reset(new WebConfigurationReader());
      return true;
    }
    

    [MethodImpl(MethodImplOptions.NoInlining)] // NoInlining for correct call stack
    public static ILog GetCurrentClassLogger()
    {
      // Frame 1 is the caller, so the logger is named after the caller's declaring type.
      var frame = new StackFrame(1, false);
      return LogManager.Adapter.GetLogger(frame.GetMethod().DeclaringType);
    }

    public static ILog GetLogger2<T>()
    {
      return GetLogger2(typeof(T));
    }

    public static ILog GetLogger2(Type type)
    {
      return LogManager.Adapter.GetLogger(type);
    }

    public ILog GetLogger<T>()
    {
      return GetLogger2<T>();
    }

    public ILog GetLogger(Type type)
    {
      return GetLogger2(type);
    }
  }
}
