/*
 * Filter core that keeps events with ID 560 in an open buffer. It fills in later 567 events from
 * the matching open entry and closes entries when a 562 arrives. Other IDs are ignored.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using FSCRLib.Streams.Util.Filters;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventLogManagement;
using FSCRLib.Streams;

namespace FSCRLib.EventAnalysis {
    internal class W2k3OaFilter : OAFilter {
        protected override FilterWithHashedBuffer<FileEvent,FileEvent>.FilterCore CreateFilterCore() {
            return new W2k3FilterCore(bufSize);
        }
        sealed class W2k3FilterCore : OAFilter.FilterCore {
            public override void Put(FileEvent b) {
                if (b == null) {
                    throw new ArgumentNullException(Assignment.Q);
                }
                // Every 560 goes to the output Buffer, but only successful ones enter openBuffer,
                // so only they can be matched later.
                if (b.EventId == 560) {
                    if (b.ETValue == EventType.Success) {
                        openBuffer.Push(b, b);
                    }
                    Buffer.Push(b, b);
                } else if (b.EventId == 567) {
                    // A 567 with no earlier open entry is dropped. Otherwise it takes user,
                    // domain, object name, logon ID and process path from that entry before it is
                    // emitted.
                    if (openBuffer.Contains(b)) {
                        IOAEvent otherFe = openBuffer.Get(b);
                        b.User = otherFe.User;
                        b.Domain = otherFe.Domain;
                        b.ObjectName = otherFe.ObjectName;
                        b.LogonId = otherFe.LogonId;
                        b.ProcessPath = otherFe.ProcessPath;
                        Buffer.Push(b, b);
                    }
                } else if (b.EventId == 562) {
                    if (openBuffer.Contains(b)) {
                        // The close time is written only if the open event is still in Buffer, and
                        // the open entry is removed either way.
                        if (Buffer.Contains(openBuffer.Get(b))) {
                            openBuffer.Get(b).Closed = b.Time;
                        }
                        openBuffer.Remove(b);
                    }
                }
            }
        }
    }
}
