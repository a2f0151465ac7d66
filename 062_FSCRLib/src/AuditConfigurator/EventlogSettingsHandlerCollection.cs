/*
 * Fans each IEventlogSettingsHandler callback out to a fixed list of handlers, in the order that
 * list gives. The constructor copies the collection it is given, so later changes to that
 * collection have no effect, and a null collection makes the List constructor throw. If one
 * handler throws, the handlers after it are skipped for that callback and the exception reaches
 * the caller.
 */
using System;
using System.Collections.Generic;
using LocalPolicyEditor;

namespace FSCRLib.AuditConfigurator
{
    public class EventlogSettingsHandlerCollection : IEventlogSettingsHandler
    {
        ICollection<IEventlogSettingsHandler> _handlers;
        public EventlogSettingsHandlerCollection(ICollection<IEventlogSettingsHandler> handlers)
        {
            _handlers = new List<IEventlogSettingsHandler>(handlers);
        }

        public void OnInvalidRetention(LogInfo li, uint actualRetention, bool autoArchiving)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnInvalidRetention(li, actualRetention, autoArchiving);
            }
        }

        public void OnInvalidSize(LogInfo li, ulong actualSize)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnInvalidSize(li, actualSize);
            }
        }

        public void OnInvalidState(LogInfo li)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnInvalidState(li);
            }
        }

        public void OnCheckSizeError(LogInfo li, System.Exception ex)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnCheckSizeError(li, ex);
            }
        }

        public void OnCheckRetentionError(LogInfo li, System.Exception ex)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnCheckRetentionError(li, ex);
            }
        }

        public void OnCheckStateError(LogInfo li, System.Exception ex)
        {
            foreach (IEventlogSettingsHandler handler in _handlers)
            {
                handler.OnCheckStateError(li, ex);
            }
        }
    }
}
