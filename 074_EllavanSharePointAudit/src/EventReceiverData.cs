/*
 * Describes one SharePoint event receiver: its class, name, event type and synchronization mode.
 */
using System;
using Microsoft.SharePoint;

namespace Ellavan.SharePoint.Audit {
  internal class EventReceiverData {
    public Type Class { get; set; }
    public string Name { get; set; }
    public SPEventReceiverType Type { get; set; }
    public SPEventReceiverSynchronization Synchronization { get; set; }
  }
}
