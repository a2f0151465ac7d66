/*
 * Delegate signature for events that carry an ExceptionEventArgs payload.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public delegate void ExceptionEventHandler(Object sender, ExceptionEventArgs e);
}
