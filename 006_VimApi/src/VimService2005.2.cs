/*
 * Provides add and remove accessors for 26 events on the VimService SOAP client. Each event keeps
 * its combined handler delegate in its own field, and each accessor touches only that one field.
 * Every accessor takes a snapshot of its field and builds a new delegate with Delegate.Combine or
 * Delegate.Remove. It then publishes that delegate with Interlocked.CompareExchange, retrying if
 * another thread changed the field in between. Because delegates are immutable and no lock is
 * taken, concurrent subscribers to the same event cannot overwrite each other's changes.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
namespace VimApi {
    using System.Xml.Serialization;
    
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Subscribing replaces the whole delegate held in yz rather than editing it, because a
        /// delegate's invocation list cannot change after creation; a list another thread already
        /// read stays intact.
        /// </summary>
        public event QueryPathSelectionPolicyOptionsCompletedEventHandler QueryPathSelectionPolicyOptionsCompleted {
            add {
                // e is the snapshot the new list is built from, and it must stay fixed during a
                // pass so CompareExchange can check that the field has not moved since the
                // snapshot was taken.
                QueryPathSelectionPolicyOptionsCompletedEventHandler e;
                // The field is read once before the loop; later passes reuse the value
                // CompareExchange returned instead of reading the field again.
                QueryPathSelectionPolicyOptionsCompletedEventHandler x = yz;
                do {
                    e = x;
                    // Combine puts value after the existing handlers, so they stay in subscription
                    // order. If e is null because nothing is subscribed yet, Combine returns value
                    // itself; a null value returns e unchanged. The cast is needed because Combine
                    // returns the base Delegate type.
                    QueryPathSelectionPolicyOptionsCompletedEventHandler y = ((QueryPathSelectionPolicyOptionsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // y is stored only if the field still references e, and the field's prior
                    // value is returned. Example: the field holds A and two threads add B and C at
                    // once. Both take A as their snapshot. The first swap stores A+B and returns
                    // A, so that loop ends. The second swap finds A+B and returns it, so that
                    // thread retries with e = A+B and stores A+B+C. Neither subscription is lost.
                    x = System.Threading.Interlocked.CompareExchange(ref yz, y, e);
                } while ((x != e));
            }
            // Unsubscribing uses the same snapshot-and-retry pattern as add, with Remove in place
            // of Combine.
            remove {
                QueryPathSelectionPolicyOptionsCompletedEventHandler e;
                QueryPathSelectionPolicyOptionsCompletedEventHandler x = yz;
                do {
                    e = x;
                    // Remove drops the last occurrence of value from e, so a handler subscribed
                    // twice needs two removals. If value is not subscribed, e comes back
                    // unchanged. Removing the only handler yields null.
                    QueryPathSelectionPolicyOptionsCompletedEventHandler y = ((QueryPathSelectionPolicyOptionsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // When the swap succeeds it returns e itself, so the loop condition is false.
                    // After a lost race, x carries the newer list into the next pass, and value is
                    // removed from that list instead.
                    x = System.Threading.Interlocked.CompareExchange(ref yz, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// The same lock-free scheme as the event above, applied to its own field za, so
        /// subscribers to these two events never contend with each other.
        /// </summary>
        public event QueryStorageArrayTypePolicyOptionsCompletedEventHandler QueryStorageArrayTypePolicyOptionsCompleted {
            add {
                QueryStorageArrayTypePolicyOptionsCompletedEventHandler e;
                QueryStorageArrayTypePolicyOptionsCompletedEventHandler x = za;
                do {
                    e = x;
                    QueryStorageArrayTypePolicyOptionsCompletedEventHandler y = ((QueryStorageArrayTypePolicyOptionsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // A retry happens only when another thread changed za between the read and the
                    // swap. Each pass does a fixed amount of work, and the loop ends on the first
                    // pass that no other writer interrupts.
                    x = System.Threading.Interlocked.CompareExchange(ref za, y, e);
                } while ((x != e));
            }
            remove {
                QueryStorageArrayTypePolicyOptionsCompletedEventHandler e;
                QueryStorageArrayTypePolicyOptionsCompletedEventHandler x = za;
                do {
                    e = x;
                    // Removing a handler that was added only to a different event leaves za as it
                    // was, because Remove searches nothing but e's own invocation list.
                    QueryStorageArrayTypePolicyOptionsCompletedEventHandler y = ((QueryStorageArrayTypePolicyOptionsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref za, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Adding a handler that is already subscribed is not rejected. Combine appends it again,
        /// so the stored delegate would call it twice.
        /// </summary>
        public event UpdateScsiLunDisplayNameCompletedEventHandler UpdateScsiLunDisplayNameCompleted {
            add {
                UpdateScsiLunDisplayNameCompletedEventHandler e;
                UpdateScsiLunDisplayNameCompletedEventHandler x = zb;
                do {
                    e = x;
                    UpdateScsiLunDisplayNameCompletedEventHandler y = ((UpdateScsiLunDisplayNameCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zb, y, e);
                } while ((x != e));
            }
            remove {
                UpdateScsiLunDisplayNameCompletedEventHandler e;
                UpdateScsiLunDisplayNameCompletedEventHandler x = zb;
                do {
                    e = x;
                    // Example: if zb holds H1+H2+H1, removing H1 drops the trailing H1 and stores
                    // H1+H2, so the first occurrence keeps its position.
                    UpdateScsiLunDisplayNameCompletedEventHandler y = ((UpdateScsiLunDisplayNameCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zb, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// A null handler is harmless in both accessors. Combine and Remove then return e, and the
        /// exchange writes back the same reference.
        /// </summary>
        public event DetachScsiLunCompletedEventHandler DetachScsiLunCompleted {
            add {
                DetachScsiLunCompletedEventHandler e;
                DetachScsiLunCompletedEventHandler x = zc;
                do {
                    e = x;
                    DetachScsiLunCompletedEventHandler y = ((DetachScsiLunCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // No lock is taken, so concurrent adds and removes on this event from
                    // different threads are settled by the retry rather than by blocking.
                    x = System.Threading.Interlocked.CompareExchange(ref zc, y, e);
                } while ((x != e));
            }
            remove {
                DetachScsiLunCompletedEventHandler e;
                DetachScsiLunCompletedEventHandler x = zc;
                do {
                    e = x;
                    DetachScsiLunCompletedEventHandler y = ((DetachScsiLunCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zc, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Building y as a new delegate means any code already holding a copy of zd's old value
        /// keeps that list, unaffected by this subscription.
        /// </summary>
        public event DetachScsiLunEx_TaskCompletedEventHandler DetachScsiLunEx_TaskCompleted {
            add {
                DetachScsiLunEx_TaskCompletedEventHandler e;
                DetachScsiLunEx_TaskCompletedEventHandler x = zd;
                do {
                    e = x;
                    DetachScsiLunEx_TaskCompletedEventHandler y = ((DetachScsiLunEx_TaskCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // A single exchange without the loop would drop this subscription whenever
                    // another thread won the race, because the failed swap stores nothing.
                    x = System.Threading.Interlocked.CompareExchange(ref zd, y, e);
                } while ((x != e));
            }
            remove {
                DetachScsiLunEx_TaskCompletedEventHandler e;
                DetachScsiLunEx_TaskCompletedEventHandler x = zd;
                do {
                    e = x;
                    // Example of a remove racing an add: zd holds A+B+C. One thread removes B and
                    // computes A+C, while another adds D and stores A+B+C+D first. The remover's
                    // swap fails and returns A+B+C+D, so it retries and stores A+C+D.
                    DetachScsiLunEx_TaskCompletedEventHandler y = ((DetachScsiLunEx_TaskCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zd, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Handlers for this event live only in ze; the add and remove below neither read nor write
        /// any other event's field.
        /// </summary>
        public event DeleteScsiLunStateCompletedEventHandler DeleteScsiLunStateCompleted {
            add {
                DeleteScsiLunStateCompletedEventHandler e;
                DeleteScsiLunStateCompletedEventHandler x = ze;
                do {
                    e = x;
                    DeleteScsiLunStateCompletedEventHandler y = ((DeleteScsiLunStateCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref ze, y, e);
                } while ((x != e));
            }
            remove {
                DeleteScsiLunStateCompletedEventHandler e;
                DeleteScsiLunStateCompletedEventHandler x = ze;
                do {
                    e = x;
                    // When the last handler is removed, Remove returns null and ze goes back to
                    // null, the same state it has before any subscription.
                    DeleteScsiLunStateCompletedEventHandler y = ((DeleteScsiLunStateCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref ze, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// The read before the loop and the CompareExchange must name the same field, here zf;
        /// otherwise the snapshot check would compare against an unrelated value.
        /// </summary>
        public event AttachScsiLunCompletedEventHandler AttachScsiLunCompleted {
            add {
                AttachScsiLunCompletedEventHandler e;
                AttachScsiLunCompletedEventHandler x = zf;
                do {
                    e = x;
                    // If value is itself a combination of handlers, Combine appends all of them,
                    // in their own order, after the handlers already in e.
                    AttachScsiLunCompletedEventHandler y = ((AttachScsiLunCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zf, y, e);
                } while ((x != e));
            }
            remove {
                AttachScsiLunCompletedEventHandler e;
                AttachScsiLunCompletedEventHandler x = zf;
                do {
                    e = x;
                    // Remove looks for value's whole invocation list as one contiguous run. If
                    // value is A+B and e is A+C+B, no such run exists, so e is returned unchanged.
                    AttachScsiLunCompletedEventHandler y = ((AttachScsiLunCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zf, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// The accessors of this event repeat the shape of every other event in the class,
        /// differing only in the delegate type and the field zg.
        /// </summary>
        public event AttachScsiLunEx_TaskCompletedEventHandler AttachScsiLunEx_TaskCompleted {
            add {
                AttachScsiLunEx_TaskCompletedEventHandler e;
                AttachScsiLunEx_TaskCompletedEventHandler x = zg;
                do {
                    e = x;
                    AttachScsiLunEx_TaskCompletedEventHandler y = ((AttachScsiLunEx_TaskCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // x receives the field's value at the moment of the exchange. Comparing it
                    // with e is how the loop tells whether y was actually stored.
                    x = System.Threading.Interlocked.CompareExchange(ref zg, y, e);
                } while ((x != e));
            }
            remove {
                AttachScsiLunEx_TaskCompletedEventHandler e;
                AttachScsiLunEx_TaskCompletedEventHandler x = zg;
                do {
                    e = x;
                    AttachScsiLunEx_TaskCompletedEventHandler y = ((AttachScsiLunEx_TaskCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Example with two removers: zg holds A+B, and one thread removes A while
                    // another removes B. If the first stores B, the second's swap fails and
                    // returns B. The second thread then retries, removes B from B, and stores
                    // null.
                    x = System.Threading.Interlocked.CompareExchange(ref zg, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// A plain read-modify-write such as assigning zh plus value could lose one of two
        /// concurrent subscriptions; the exchange loop below prevents that.
        /// </summary>
        public event RefreshStorageSystemCompletedEventHandler RefreshStorageSystemCompleted {
            add {
                RefreshStorageSystemCompletedEventHandler e;
                RefreshStorageSystemCompletedEventHandler x = zh;
                do {
                    e = x;
                    // Adding a null handler to an empty event gives Combine(null, null), which is
                    // null, so zh stays null.
                    RefreshStorageSystemCompletedEventHandler y = ((RefreshStorageSystemCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zh, y, e);
                } while ((x != e));
            }
            remove {
                RefreshStorageSystemCompletedEventHandler e;
                RefreshStorageSystemCompletedEventHandler x = zh;
                do {
                    e = x;
                    RefreshStorageSystemCompletedEventHandler y = ((RefreshStorageSystemCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // A y computed from a stale snapshot is thrown away when the exchange fails
                    // and is rebuilt from the fresh list on the next pass.
                    x = System.Threading.Interlocked.CompareExchange(ref zh, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers to this event go into zi only; the accessors depend on no other field and no
        /// call order.
        /// </summary>
        public event DiscoverFcoeHbasCompletedEventHandler DiscoverFcoeHbasCompleted {
            add {
                DiscoverFcoeHbasCompletedEventHandler e;
                DiscoverFcoeHbasCompletedEventHandler x = zi;
                do {
                    e = x;
                    DiscoverFcoeHbasCompletedEventHandler y = ((DiscoverFcoeHbasCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // If zi still matches the snapshot, this single exchange both checks the field
                    // and publishes the new list; no other thread can slip a write between the
                    // two.
                    x = System.Threading.Interlocked.CompareExchange(ref zi, y, e);
                } while ((x != e));
            }
            remove {
                DiscoverFcoeHbasCompletedEventHandler e;
                DiscoverFcoeHbasCompletedEventHandler x = zi;
                do {
                    e = x;
                    DiscoverFcoeHbasCompletedEventHandler y = ((DiscoverFcoeHbasCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Example of an add racing a remove of the same handler H on an empty zi: if
                    // the remove swaps first, it turns null into null, and the later add leaves H
                    // subscribed. If the add swaps first, the remove's retry takes H out again.
                    // The final state follows the order in which the swaps land.
                    x = System.Threading.Interlocked.CompareExchange(ref zi, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Handler order in zj is the order in which the successful swaps landed, which under
        /// contention can differ from the order in which threads called add.
        /// </summary>
        public event MarkForRemovalCompletedEventHandler MarkForRemovalCompleted {
            add {
                MarkForRemovalCompletedEventHandler e;
                MarkForRemovalCompletedEventHandler x = zj;
                do {
                    e = x;
                    MarkForRemovalCompletedEventHandler y = ((MarkForRemovalCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // The retry does not recompute value; only e changes between passes, so the
                    // same handler is appended to whichever list is current.
                    x = System.Threading.Interlocked.CompareExchange(ref zj, y, e);
                } while ((x != e));
            }
            remove {
                MarkForRemovalCompletedEventHandler e;
                MarkForRemovalCompletedEventHandler x = zj;
                do {
                    e = x;
                    MarkForRemovalCompletedEventHandler y = ((MarkForRemovalCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Unsubscribing a handler that was never added still completes in one pass:
                    // Remove returns e, and the exchange stores e over e.
                    x = System.Threading.Interlocked.CompareExchange(ref zj, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// The event's accessors keep zk consistent under concurrent subscription without any lock
        /// object, so no lock ordering needs to be respected when calling them.
        /// </summary>
        public event FormatVffsCompletedEventHandler FormatVffsCompleted {
            add {
                FormatVffsCompletedEventHandler e;
                FormatVffsCompletedEventHandler x = zk;
                do {
                    e = x;
                    FormatVffsCompletedEventHandler y = ((FormatVffsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // Example: zk is null and one handler F is added. Combine(null, F) is F, the
                    // exchange sees null equal to the snapshot, stores F and returns null, and the
                    // loop ends after one pass.
                    x = System.Threading.Interlocked.CompareExchange(ref zk, y, e);
                } while ((x != e));
            }
            remove {
                FormatVffsCompletedEventHandler e;
                FormatVffsCompletedEventHandler x = zk;
                do {
                    e = x;
                    FormatVffsCompletedEventHandler y = ((FormatVffsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Removing F from a zk that holds only F yields null, which is stored back,
                    // leaving the event with no subscribers.
                    x = System.Threading.Interlocked.CompareExchange(ref zk, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Handlers for this event are kept in zl, which only these two accessors read and write
        /// here.
        /// </summary>
        public event ExtendVffsCompletedEventHandler ExtendVffsCompleted {
            add {
                ExtendVffsCompletedEventHandler e;
                ExtendVffsCompletedEventHandler x = zl;
                do {
                    e = x;
                    ExtendVffsCompletedEventHandler y = ((ExtendVffsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // Under contention each failed exchange costs one more Combine on the latest
                    // list; the loop repeats only as long as other threads keep changing zl.
                    x = System.Threading.Interlocked.CompareExchange(ref zl, y, e);
                } while ((x != e));
            }
            remove {
                ExtendVffsCompletedEventHandler e;
                ExtendVffsCompletedEventHandler x = zl;
                do {
                    e = x;
                    ExtendVffsCompletedEventHandler y = ((ExtendVffsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Remove compares handlers by target and method, so a different delegate
                    // instance wrapping the same method on the same object unsubscribes the
                    // original.
                    x = System.Threading.Interlocked.CompareExchange(ref zl, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Same pattern as the preceding events, keeping subscribers in zm.
        /// </summary>
        public event DestroyVffsCompletedEventHandler DestroyVffsCompleted {
            add {
                DestroyVffsCompletedEventHandler e;
                DestroyVffsCompletedEventHandler x = zm;
                do {
                    e = x;
                    DestroyVffsCompletedEventHandler y = ((DestroyVffsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // The exchange publishes y as a whole, so a thread reading zm sees either the
                    // list without value or the list with it, never something in between.
                    x = System.Threading.Interlocked.CompareExchange(ref zm, y, e);
                } while ((x != e));
            }
            remove {
                DestroyVffsCompletedEventHandler e;
                DestroyVffsCompletedEventHandler x = zm;
                do {
                    e = x;
                    DestroyVffsCompletedEventHandler y = ((DestroyVffsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Removing a handler that appears at the front of zm keeps the remaining
                    // handlers in their original relative order.
                    x = System.Threading.Interlocked.CompareExchange(ref zm, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zn, updated only through the exchange loops
        /// below.
        /// </summary>
        public event MountVffsVolumeCompletedEventHandler MountVffsVolumeCompleted {
            add {
                MountVffsVolumeCompletedEventHandler e;
                MountVffsVolumeCompletedEventHandler x = zn;
                do {
                    e = x;
                    MountVffsVolumeCompletedEventHandler y = ((MountVffsVolumeCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // After a failed exchange, x already holds the newer list, so the next pass
                    // rebuilds y from it without reading zn again.
                    x = System.Threading.Interlocked.CompareExchange(ref zn, y, e);
                } while ((x != e));
            }
            remove {
                MountVffsVolumeCompletedEventHandler e;
                MountVffsVolumeCompletedEventHandler x = zn;
                do {
                    e = x;
                    MountVffsVolumeCompletedEventHandler y = ((MountVffsVolumeCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // As with add, a failed exchange here discards y and repeats the Remove
                    // against the list returned in x.
                    x = System.Threading.Interlocked.CompareExchange(ref zn, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zo, updated only through the exchange loops
        /// below.
        /// </summary>
        public event UnmountVffsVolumeCompletedEventHandler UnmountVffsVolumeCompleted {
            add {
                UnmountVffsVolumeCompletedEventHandler e;
                UnmountVffsVolumeCompletedEventHandler x = zo;
                do {
                    e = x;
                    UnmountVffsVolumeCompletedEventHandler y = ((UnmountVffsVolumeCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // Subscribing the same handler from two threads at once leaves it in zo twice,
                    // once for each swap that landed.
                    x = System.Threading.Interlocked.CompareExchange(ref zo, y, e);
                } while ((x != e));
            }
            remove {
                UnmountVffsVolumeCompletedEventHandler e;
                UnmountVffsVolumeCompletedEventHandler x = zo;
                do {
                    e = x;
                    UnmountVffsVolumeCompletedEventHandler y = ((UnmountVffsVolumeCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // A handler added twice stays subscribed after one removal; only the last of
                    // its two occurrences is dropped.
                    x = System.Threading.Interlocked.CompareExchange(ref zo, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zp; the add and remove accessors do not depend on
        /// each other being called in any particular order.
        /// </summary>
        public event DeleteVffsVolumeStateCompletedEventHandler DeleteVffsVolumeStateCompleted {
            add {
                DeleteVffsVolumeStateCompletedEventHandler e;
                DeleteVffsVolumeStateCompletedEventHandler x = zp;
                do {
                    e = x;
                    DeleteVffsVolumeStateCompletedEventHandler y = ((DeleteVffsVolumeStateCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // The exchange checks that zp still references e, the exact object the
                    // snapshot read, before storing y.
                    x = System.Threading.Interlocked.CompareExchange(ref zp, y, e);
                } while ((x != e));
            }
            remove {
                DeleteVffsVolumeStateCompletedEventHandler e;
                DeleteVffsVolumeStateCompletedEventHandler x = zp;
                do {
                    e = x;
                    DeleteVffsVolumeStateCompletedEventHandler y = ((DeleteVffsVolumeStateCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zp, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zq and updated with the same retry loop.
        /// </summary>
        public event RescanVffsCompletedEventHandler RescanVffsCompleted {
            add {
                RescanVffsCompletedEventHandler e;
                RescanVffsCompletedEventHandler x = zq;
                do {
                    e = x;
                    RescanVffsCompletedEventHandler y = ((RescanVffsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // If no other thread touches zq, this exchange succeeds on the first pass and
                    // the loop body runs once.
                    x = System.Threading.Interlocked.CompareExchange(ref zq, y, e);
                } while ((x != e));
            }
            remove {
                RescanVffsCompletedEventHandler e;
                RescanVffsCompletedEventHandler x = zq;
                do {
                    e = x;
                    RescanVffsCompletedEventHandler y = ((RescanVffsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zq, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zr and updated with the same retry loop.
        /// </summary>
        public event QueryAvailableSsdsCompletedEventHandler QueryAvailableSsdsCompleted {
            add {
                QueryAvailableSsdsCompletedEventHandler e;
                QueryAvailableSsdsCompletedEventHandler x = zr;
                do {
                    e = x;
                    QueryAvailableSsdsCompletedEventHandler y = ((QueryAvailableSsdsCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zr, y, e);
                } while ((x != e));
            }
            remove {
                QueryAvailableSsdsCompletedEventHandler e;
                QueryAvailableSsdsCompletedEventHandler x = zr;
                do {
                    e = x;
                    QueryAvailableSsdsCompletedEventHandler y = ((QueryAvailableSsdsCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Emptying zr by removing each handler in turn ends with null stored, so a
                    // later add starts again from Combine(null, value).
                    x = System.Threading.Interlocked.CompareExchange(ref zr, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zs and updated with the same retry loop.
        /// </summary>
        public event SetNFSUserCompletedEventHandler SetNFSUserCompleted {
            add {
                SetNFSUserCompletedEventHandler e;
                SetNFSUserCompletedEventHandler x = zs;
                do {
                    e = x;
                    SetNFSUserCompletedEventHandler y = ((SetNFSUserCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // A failed exchange leaves zs exactly as the other thread left it; nothing is
                    // written until a pass finds the snapshot still current.
                    x = System.Threading.Interlocked.CompareExchange(ref zs, y, e);
                } while ((x != e));
            }
            remove {
                SetNFSUserCompletedEventHandler e;
                SetNFSUserCompletedEventHandler x = zs;
                do {
                    e = x;
                    SetNFSUserCompletedEventHandler y = ((SetNFSUserCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zs, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zt and updated with the same retry loop.
        /// </summary>
        public event ChangeNFSUserPasswordCompletedEventHandler ChangeNFSUserPasswordCompleted {
            add {
                ChangeNFSUserPasswordCompletedEventHandler e;
                ChangeNFSUserPasswordCompletedEventHandler x = zt;
                do {
                    e = x;
                    ChangeNFSUserPasswordCompletedEventHandler y = ((ChangeNFSUserPasswordCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zt, y, e);
                } while ((x != e));
            }
            remove {
                ChangeNFSUserPasswordCompletedEventHandler e;
                ChangeNFSUserPasswordCompletedEventHandler x = zt;
                do {
                    e = x;
                    ChangeNFSUserPasswordCompletedEventHandler y = ((ChangeNFSUserPasswordCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // The handler to remove is fixed by value; only the list it is removed from is
                    // refreshed on each retry.
                    x = System.Threading.Interlocked.CompareExchange(ref zt, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zu and updated with the same retry loop.
        /// </summary>
        public event QueryNFSUserCompletedEventHandler QueryNFSUserCompleted {
            add {
                QueryNFSUserCompletedEventHandler e;
                QueryNFSUserCompletedEventHandler x = zu;
                do {
                    e = x;
                    QueryNFSUserCompletedEventHandler y = ((QueryNFSUserCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    // Because the new list is built before the exchange, building it has no effect
                    // on zu unless the exchange succeeds.
                    x = System.Threading.Interlocked.CompareExchange(ref zu, y, e);
                } while ((x != e));
            }
            remove {
                QueryNFSUserCompletedEventHandler e;
                QueryNFSUserCompletedEventHandler x = zu;
                do {
                    e = x;
                    QueryNFSUserCompletedEventHandler y = ((QueryNFSUserCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zu, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zv and updated with the same retry loop.
        /// </summary>
        public event ClearNFSUserCompletedEventHandler ClearNFSUserCompleted {
            add {
                ClearNFSUserCompletedEventHandler e;
                ClearNFSUserCompletedEventHandler x = zv;
                do {
                    e = x;
                    ClearNFSUserCompletedEventHandler y = ((ClearNFSUserCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zv, y, e);
                } while ((x != e));
            }
            remove {
                ClearNFSUserCompletedEventHandler e;
                ClearNFSUserCompletedEventHandler x = zv;
                do {
                    e = x;
                    ClearNFSUserCompletedEventHandler y = ((ClearNFSUserCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zv, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zw and updated with the same retry loop.
        /// </summary>
        public event TurnDiskLocatorLedOn_TaskCompletedEventHandler TurnDiskLocatorLedOn_TaskCompleted {
            add {
                TurnDiskLocatorLedOn_TaskCompletedEventHandler e;
                TurnDiskLocatorLedOn_TaskCompletedEventHandler x = zw;
                do {
                    e = x;
                    TurnDiskLocatorLedOn_TaskCompletedEventHandler y = ((TurnDiskLocatorLedOn_TaskCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zw, y, e);
                } while ((x != e));
            }
            remove {
                TurnDiskLocatorLedOn_TaskCompletedEventHandler e;
                TurnDiskLocatorLedOn_TaskCompletedEventHandler x = zw;
                do {
                    e = x;
                    TurnDiskLocatorLedOn_TaskCompletedEventHandler y = ((TurnDiskLocatorLedOn_TaskCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // A removal that finds nothing to remove leaves zw unchanged rather than
                    // raising an error.
                    x = System.Threading.Interlocked.CompareExchange(ref zw, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zx and updated with the same retry loop.
        /// </summary>
        public event TurnDiskLocatorLedOff_TaskCompletedEventHandler TurnDiskLocatorLedOff_TaskCompleted {
            add {
                TurnDiskLocatorLedOff_TaskCompletedEventHandler e;
                TurnDiskLocatorLedOff_TaskCompletedEventHandler x = zx;
                do {
                    e = x;
                    TurnDiskLocatorLedOff_TaskCompletedEventHandler y = ((TurnDiskLocatorLedOff_TaskCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zx, y, e);
                } while ((x != e));
            }
            remove {
                TurnDiskLocatorLedOff_TaskCompletedEventHandler e;
                TurnDiskLocatorLedOff_TaskCompletedEventHandler x = zx;
                do {
                    e = x;
                    TurnDiskLocatorLedOff_TaskCompletedEventHandler y = ((TurnDiskLocatorLedOff_TaskCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zx, y, e);
                } while ((x != e));
            }
        }
        
        /// <summary>
        /// Subscribers for this event are kept in zy, the last of the per-event fields in this part
        /// of the class.
        /// </summary>
        public event MarkAsSsd_TaskCompletedEventHandler MarkAsSsd_TaskCompleted {
            add {
                MarkAsSsd_TaskCompletedEventHandler e;
                MarkAsSsd_TaskCompletedEventHandler x = zy;
                do {
                    e = x;
                    MarkAsSsd_TaskCompletedEventHandler y = ((MarkAsSsd_TaskCompletedEventHandler)(System.Delegate.Combine(e, value)));
                    x = System.Threading.Interlocked.CompareExchange(ref zy, y, e);
                } while ((x != e));
            }
            remove {
                MarkAsSsd_TaskCompletedEventHandler e;
                MarkAsSsd_TaskCompletedEventHandler x = zy;
                do {
                    e = x;
                    MarkAsSsd_TaskCompletedEventHandler y = ((MarkAsSsd_TaskCompletedEventHandler)(System.Delegate.Remove(e, value)));
                    // Once this exchange stores y, later adds and removes on the event start from
                    // the list left here in zy.
                    x = System.Threading.Interlocked.CompareExchange(ref zy, y, e);
                } while ((x != e));
            }
        }
    }
}
