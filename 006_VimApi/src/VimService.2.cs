/*
 * Keeps one private delegate field per completion event of a SOAP client class and exposes each
 * field as a public event whose add and remove accessors update it without a lock. Each accessor
 * reads the field, builds a new delegate with Delegate.Combine or Delegate.Remove, and publishes
 * it with Interlocked.CompareExchange. It retries until no other thread has changed the field in
 * between. The fields are the only shared state, and because delegates are immutable a published
 * list is never altered in place. No accessor depends on another call having run first.
 */
namespace VimApi {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Backing store for RenameSnapshotCompleted: null until a handler is added, then the
        /// combined invocation list. The event accessors below change it only by swapping in a
        /// whole new reference, never by editing the list it points to.
        /// </summary>
        private RenameSnapshotCompletedEventHandler RenameSnapshotCompletedEvent;
        
        /// <summary>
        /// Like every field here it starts null, which needs no special case: Delegate.Combine with
        /// a null first argument returns the added handler alone, so the first add behaves like any
        /// other.
        /// </summary>
        private ExportSnapshotCompletedEventHandler ExportSnapshotCompletedEvent;
        
        private CheckCompatibility_TaskCompletedEventHandler CheckCompatibility_TaskCompletedEvent;
        
        private CheckVmConfig_TaskCompletedEventHandler CheckVmConfig_TaskCompletedEvent;
        
        private CheckPowerOn_TaskCompletedEventHandler CheckPowerOn_TaskCompletedEvent;
        
        private QueryVMotionCompatibilityEx_TaskCompletedEventHandler QueryVMotionCompatibilityEx_TaskCompletedEvent;
        
        private CheckMigrate_TaskCompletedEventHandler CheckMigrate_TaskCompletedEvent;
        
        private CheckRelocate_TaskCompletedEventHandler CheckRelocate_TaskCompletedEvent;
        
        private CheckClone_TaskCompletedEventHandler CheckClone_TaskCompletedEvent;
        
        private CheckInstantClone_TaskCompletedEventHandler CheckInstantClone_TaskCompletedEvent;

        /// <summary>
        /// Backing fields for the alias events. Each one is written only by its own event's
        /// accessors, so a busy event never causes retries in another.
        /// </summary>
        private AddGuestAliasCompletedEventHandler AddGuestAliasCompletedEvent;
        
        private RemoveGuestAliasCompletedEventHandler RemoveGuestAliasCompletedEvent;
        
        private RemoveGuestAliasByCertCompletedEventHandler RemoveGuestAliasByCertCompletedEvent;
        
        private ListGuestAliasesCompletedEventHandler ListGuestAliasesCompletedEvent;
        
        private ListGuestMappedAliasesCompletedEventHandler ListGuestMappedAliasesCompletedEvent;

        /// <summary>
        /// Backing fields for the in-guest credential and file events, kept under the same rule:
        /// each is replaced whole by a compare-and-swap in its own accessors and never shared
        /// between events.
        /// </summary>
        private ValidateCredentialsInGuestCompletedEventHandler ValidateCredentialsInGuestCompletedEvent;
        
        private AcquireCredentialsInGuestCompletedEventHandler AcquireCredentialsInGuestCompletedEvent;
        
        private ReleaseCredentialsInGuestCompletedEventHandler ReleaseCredentialsInGuestCompletedEvent;
        
        private MakeDirectoryInGuestCompletedEventHandler MakeDirectoryInGuestCompletedEvent;
        
        private DeleteFileInGuestCompletedEventHandler DeleteFileInGuestCompletedEvent;
        
        private DeleteDirectoryInGuestCompletedEventHandler DeleteDirectoryInGuestCompletedEvent;
        
        private MoveDirectoryInGuestCompletedEventHandler MoveDirectoryInGuestCompletedEvent;
        
        private MoveFileInGuestCompletedEventHandler MoveFileInGuestCompletedEvent;
        
        private CreateTemporaryFileInGuestCompletedEventHandler CreateTemporaryFileInGuestCompletedEvent;
        
        private CreateTemporaryDirectoryInGuestCompletedEventHandler CreateTemporaryDirectoryInGuestCompletedEvent;
        
        private ListFilesInGuestCompletedEventHandler ListFilesInGuestCompletedEvent;
        /// <summary>
        /// Add and remove run as optimistic compare-and-swap loops instead of taking a lock.
        /// Concurrent subscriptions from several threads therefore never overwrite each other's
        /// handlers, and no caller blocks.
        /// </summary>
        public event RenameSnapshotCompletedEventHandler RenameSnapshotCompleted {
            add {
                // Snapshot of the current list. It may be stale by the time the exchange runs, and
                // the loop detects that instead of preventing it.
                RenameSnapshotCompletedEventHandler e = RenameSnapshotCompletedEvent;
                RenameSnapshotCompletedEventHandler x;
                // The loop test casts both sides to object so it compares references. The delegate
                // == operator compares invocation lists by content, so an equal-content but
                // different instance would end the loop even though CompareExchange, which
                // compares references, wrote nothing.
                do {
                    // x is the value this pass assumes the field still holds; the write below
                    // succeeds only if that assumption is still true when it runs.
                    x = e;
                    // Combine never alters x. It returns a new delegate with value's handlers
                    // appended after x's, or x itself when value is null, or value when x is null.
                    RenameSnapshotCompletedEventHandler y = (RenameSnapshotCompletedEventHandler)System.Delegate.Combine(x, value);
                    // CompareExchange stores y only if the field still references x, and it
                    // returns the prior value either way. Example: the field holds A and this
                    // thread builds A+B, but another thread stores A+C first. The exchange returns
                    // A+C, which differs from x, so the next pass builds A+C+B and stores it.
                    e = System.Threading.Interlocked.CompareExchange(ref RenameSnapshotCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            // Remove runs the same retry loop with Delegate.Remove in place of Combine, so a
            // handler added concurrently by another thread is not lost through a write based on a
            // stale snapshot.
            remove {
                RenameSnapshotCompletedEventHandler e = RenameSnapshotCompletedEvent;
                RenameSnapshotCompletedEventHandler x;
                do {
                    x = e;
                    // Delegate.Remove drops the last occurrence of value's invocation list from x.
                    // If value is null or absent it returns x unchanged, and removing the only
                    // handler returns null, which returns the field to its empty state.
                    RenameSnapshotCompletedEventHandler y = (RenameSnapshotCompletedEventHandler)System.Delegate.Remove(x, value);
                    // When nothing was removed, y is x itself, so the exchange writes back the
                    // same reference and the loop ends after one pass without changing anything.
                    e = System.Threading.Interlocked.CompareExchange(ref RenameSnapshotCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Same accessor loop as RenameSnapshotCompleted, but over its own backing field, so
        /// contention here and contention there never interfere.
        /// </summary>
        public event ExportSnapshotCompletedEventHandler ExportSnapshotCompleted {
            add {
                ExportSnapshotCompletedEventHandler e = ExportSnapshotCompletedEvent;
                ExportSnapshotCompletedEventHandler x;
                do {
                    x = e;
                    // Duplicate adds are kept rather than ignored: adding handler H twice yields
                    // the list H+H, and H then runs twice each time the list is invoked.
                    ExportSnapshotCompletedEventHandler y = (ExportSnapshotCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ExportSnapshotCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ExportSnapshotCompletedEventHandler e = ExportSnapshotCompletedEvent;
                ExportSnapshotCompletedEventHandler x;
                do {
                    x = e;
                    // Removal takes out one copy at a time: from H+H one removal of H leaves H,
                    // and a second removal leaves null.
                    ExportSnapshotCompletedEventHandler y = (ExportSnapshotCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ExportSnapshotCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// The add accessor is the only writer that grows this field, and the remove accessor is
        /// the only one that shrinks it.
        /// </summary>
        public event CheckCompatibility_TaskCompletedEventHandler CheckCompatibility_TaskCompleted {
            add {
                CheckCompatibility_TaskCompletedEventHandler e = CheckCompatibility_TaskCompletedEvent;
                CheckCompatibility_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // Handlers keep the order they were added in, because Combine appends value
                    // after x: adding A and then B gives A+B, and A runs first.
                    CheckCompatibility_TaskCompletedEventHandler y = (CheckCompatibility_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckCompatibility_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckCompatibility_TaskCompletedEventHandler e = CheckCompatibility_TaskCompletedEvent;
                CheckCompatibility_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // When value is itself a multicast list, Remove drops it only as a contiguous
                    // run at the end-most match. From A+B+C, removing B+C leaves A, but removing
                    // A+C leaves A+B+C unchanged because A and C are not adjacent.
                    CheckCompatibility_TaskCompletedEventHandler y = (CheckCompatibility_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckCompatibility_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Both accessors read the field once before the loop and afterwards take their next
        /// snapshot only from CompareExchange's return value, avoiding an extra read per retry.
        /// </summary>
        public event CheckVmConfig_TaskCompletedEventHandler CheckVmConfig_TaskCompleted {
            add {
                CheckVmConfig_TaskCompletedEventHandler e = CheckVmConfig_TaskCompletedEvent;
                CheckVmConfig_TaskCompletedEventHandler x;
                do {
                    x = e;
                    CheckVmConfig_TaskCompletedEventHandler y = (CheckVmConfig_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    // A field that went from A to B and back to A between the read and the
                    // exchange still counts as unchanged. That is harmless, since storing A plus
                    // value is exactly the intended result.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckVmConfig_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckVmConfig_TaskCompletedEventHandler e = CheckVmConfig_TaskCompletedEvent;
                CheckVmConfig_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // A handler matches for removal when it wraps the same method on the same
                    // target object. A newly created delegate for the same instance method and
                    // object still matches, but a separate closure instance does not.
                    CheckVmConfig_TaskCompletedEventHandler y = (CheckVmConfig_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckVmConfig_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Only one thread's exchange can succeed for a given prior value, so when several adds
        /// race, each losing thread retries on top of the winner's list.
        /// </summary>
        public event CheckPowerOn_TaskCompletedEventHandler CheckPowerOn_TaskCompleted {
            add {
                CheckPowerOn_TaskCompletedEventHandler e = CheckPowerOn_TaskCompletedEvent;
                CheckPowerOn_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // Adding a multicast value splices its whole list in: Combine(A, B+C) gives
                    // A+B+C, and a later Remove of B+C takes both back out together.
                    CheckPowerOn_TaskCompletedEventHandler y = (CheckPowerOn_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    // The plain read before the loop may see an older list than another thread has
                    // just written. The exchange then fails and returns the newer one, so the
                    // stale read costs only one extra pass.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckPowerOn_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckPowerOn_TaskCompletedEventHandler e = CheckPowerOn_TaskCompletedEvent;
                CheckPowerOn_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // Removing a null value returns x unchanged, so the field keeps its list and
                    // the loop exits after one pass.
                    CheckPowerOn_TaskCompletedEventHandler y = (CheckPowerOn_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckPowerOn_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Each accessor loop is lock-free: a pass can fail only because another thread's exchange
        /// succeeded, so across all threads some update always completes.
        /// </summary>
        public event QueryVMotionCompatibilityEx_TaskCompletedEventHandler QueryVMotionCompatibilityEx_TaskCompleted {
            add {
                QueryVMotionCompatibilityEx_TaskCompletedEventHandler e = QueryVMotionCompatibilityEx_TaskCompletedEvent;
                QueryVMotionCompatibilityEx_TaskCompletedEventHandler x;
                do {
                    x = e;
                    QueryVMotionCompatibilityEx_TaskCompletedEventHandler y = (QueryVMotionCompatibilityEx_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    // Every pass builds a new delegate, so under heavy contention failed passes
                    // allocate lists that are simply dropped. Only the one that wins the exchange
                    // is kept.
                    e = System.Threading.Interlocked.CompareExchange(ref QueryVMotionCompatibilityEx_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                QueryVMotionCompatibilityEx_TaskCompletedEventHandler e = QueryVMotionCompatibilityEx_TaskCompletedEvent;
                QueryVMotionCompatibilityEx_TaskCompletedEventHandler x;
                do {
                    x = e;
                    QueryVMotionCompatibilityEx_TaskCompletedEventHandler y = (QueryVMotionCompatibilityEx_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Remove also builds a new delegate rather than editing x, so a list already
                    // copied elsewhere keeps all its handlers after the removal is published.
                    e = System.Threading.Interlocked.CompareExchange(ref QueryVMotionCompatibilityEx_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Each event here pairs an accessor with a backing field of exactly the delegate type the
        /// event declares, which the casts below depend on.
        /// </summary>
        public event CheckMigrate_TaskCompletedEventHandler CheckMigrate_TaskCompleted {
            add {
                CheckMigrate_TaskCompletedEventHandler e = CheckMigrate_TaskCompletedEvent;
                CheckMigrate_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // The cast cannot fail: Combine returns the base Delegate type, but both
                    // arguments share this handler type, so the result is an instance of it.
                    // Combine throws only when argument types differ.
                    CheckMigrate_TaskCompletedEventHandler y = (CheckMigrate_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckMigrate_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckMigrate_TaskCompletedEventHandler e = CheckMigrate_TaskCompletedEvent;
                CheckMigrate_TaskCompletedEventHandler x;
                do {
                    x = e;
                    CheckMigrate_TaskCompletedEventHandler y = (CheckMigrate_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    // The exchange writes a single reference, which is atomic, so any read of the
                    // field sees either the whole old list or the whole new one, never a mix.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckMigrate_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Subscribing and unsubscribing from different threads at once is resolved by retries, not
        /// by ordering. The final list reflects every completed call in the order their exchanges
        /// succeeded.
        /// </summary>
        public event CheckRelocate_TaskCompletedEventHandler CheckRelocate_TaskCompleted {
            add {
                CheckRelocate_TaskCompletedEventHandler e = CheckRelocate_TaskCompletedEvent;
                CheckRelocate_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // If value is null the result is x itself, and the exchange writes back the
                    // same reference; the call changes nothing and returns after one pass.
                    CheckRelocate_TaskCompletedEventHandler y = (CheckRelocate_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckRelocate_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckRelocate_TaskCompletedEventHandler e = CheckRelocate_TaskCompletedEvent;
                CheckRelocate_TaskCompletedEventHandler x;
                do {
                    x = e;
                    CheckRelocate_TaskCompletedEventHandler y = (CheckRelocate_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    // When this removal empties the list, null is stored, and a later add starts
                    // again from the null case of Combine.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckRelocate_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The event exposes only add and remove to outside code; the backing field itself stays
        /// private, so outside code cannot replace or clear the list directly.
        /// </summary>
        public event CheckClone_TaskCompletedEventHandler CheckClone_TaskCompleted {
            add {
                CheckClone_TaskCompletedEventHandler e = CheckClone_TaskCompletedEvent;
                CheckClone_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // Combining onto a list that already holds many handlers copies them all into
                    // the new delegate, so each add costs time in proportion to the current list
                    // length.
                    CheckClone_TaskCompletedEventHandler y = (CheckClone_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckClone_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckClone_TaskCompletedEventHandler e = CheckClone_TaskCompletedEvent;
                CheckClone_TaskCompletedEventHandler x;
                do {
                    x = e;
                    CheckClone_TaskCompletedEventHandler y = (CheckClone_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    // A failed exchange here leaves the field exactly as the other thread wrote
                    // it; this pass's y is discarded and rebuilt from e on the next pass.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckClone_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The accessors return nothing and signal no outcome; an add or remove that finds nothing
        /// to do completes silently.
        /// </summary>
        public event CheckInstantClone_TaskCompletedEventHandler CheckInstantClone_TaskCompleted {
            add {
                CheckInstantClone_TaskCompletedEventHandler e = CheckInstantClone_TaskCompletedEvent;
                CheckInstantClone_TaskCompletedEventHandler x;
                do {
                    x = e;
                    // value may already be present in x; Combine does not check, so the list grows
                    // by another copy.
                    CheckInstantClone_TaskCompletedEventHandler y = (CheckInstantClone_TaskCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CheckInstantClone_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CheckInstantClone_TaskCompletedEventHandler e = CheckInstantClone_TaskCompletedEvent;
                CheckInstantClone_TaskCompletedEventHandler x;
                do {
                    x = e;
                    CheckInstantClone_TaskCompletedEventHandler y = (CheckInstantClone_TaskCompletedEventHandler)System.Delegate.Remove(x, value);
                    // The loop ends only once the field holds the list this pass built, or once
                    // nothing changed.
                    e = System.Threading.Interlocked.CompareExchange(ref CheckInstantClone_TaskCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// First of the alias events; its accessors follow the same read, build, compare-and-swap,
        /// retry sequence.
        /// </summary>
        public event AddGuestAliasCompletedEventHandler AddGuestAliasCompleted {
            add {
                AddGuestAliasCompletedEventHandler e = AddGuestAliasCompletedEvent;
                AddGuestAliasCompletedEventHandler x;
                do {
                    x = e;
                    // Combine(null, null) returns null, so adding a null handler to an empty event
                    // leaves the field null.
                    AddGuestAliasCompletedEventHandler y = (AddGuestAliasCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref AddGuestAliasCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                AddGuestAliasCompletedEventHandler e = AddGuestAliasCompletedEvent;
                AddGuestAliasCompletedEventHandler x;
                do {
                    x = e;
                    AddGuestAliasCompletedEventHandler y = (AddGuestAliasCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Because the comparison and the write are one atomic step, a handler added by
                    // another thread after this thread's read survives this removal on the retry
                    // pass.
                    e = System.Threading.Interlocked.CompareExchange(ref AddGuestAliasCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The remove accessor can only take away handlers that are in the current list; it never
        /// adds one.
        /// </summary>
        public event RemoveGuestAliasCompletedEventHandler RemoveGuestAliasCompleted {
            add {
                RemoveGuestAliasCompletedEventHandler e = RemoveGuestAliasCompletedEvent;
                RemoveGuestAliasCompletedEventHandler x;
                do {
                    x = e;
                    RemoveGuestAliasCompletedEventHandler y = (RemoveGuestAliasCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref RemoveGuestAliasCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                RemoveGuestAliasCompletedEventHandler e = RemoveGuestAliasCompletedEvent;
                RemoveGuestAliasCompletedEventHandler x;
                do {
                    x = e;
                    RemoveGuestAliasCompletedEventHandler y = (RemoveGuestAliasCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Example with three threads: one removes A from A+B while two others add C
                    // and D. Whatever order the exchanges succeed in, the final list is B plus C
                    // and D in that order.
                    e = System.Threading.Interlocked.CompareExchange(ref RemoveGuestAliasCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Unsubscribing a handler that was never added to this event is a no-op, even if the same
        /// handler is attached to a different event in this class.
        /// </summary>
        public event RemoveGuestAliasByCertCompletedEventHandler RemoveGuestAliasByCertCompleted {
            add {
                RemoveGuestAliasByCertCompletedEventHandler e = RemoveGuestAliasByCertCompletedEvent;
                RemoveGuestAliasByCertCompletedEventHandler x;
                do {
                    x = e;
                    // The new list is built from x, the pass's assumed value, not from e, so a
                    // retry always rebuilds from the latest value actually seen in the field.
                    RemoveGuestAliasByCertCompletedEventHandler y = (RemoveGuestAliasByCertCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref RemoveGuestAliasByCertCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                RemoveGuestAliasByCertCompletedEventHandler e = RemoveGuestAliasByCertCompletedEvent;
                RemoveGuestAliasByCertCompletedEventHandler x;
                do {
                    x = e;
                    RemoveGuestAliasByCertCompletedEventHandler y = (RemoveGuestAliasByCertCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref RemoveGuestAliasByCertCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The add accessor cannot fail on a null field or a null value; it raises no exception for
        /// either case.
        /// </summary>
        public event ListGuestAliasesCompletedEventHandler ListGuestAliasesCompleted {
            add {
                ListGuestAliasesCompletedEventHandler e = ListGuestAliasesCompletedEvent;
                ListGuestAliasesCompletedEventHandler x;
                do {
                    x = e;
                    ListGuestAliasesCompletedEventHandler y = (ListGuestAliasesCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ListGuestAliasesCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ListGuestAliasesCompletedEventHandler e = ListGuestAliasesCompletedEvent;
                ListGuestAliasesCompletedEventHandler x;
                do {
                    x = e;
                    // Removing a handler that appears in the middle of the list keeps the order of
                    // the rest: removing B from A+B+C gives A+C.
                    ListGuestAliasesCompletedEventHandler y = (ListGuestAliasesCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ListGuestAliasesCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Each pass of the loop reads the field at most once, through CompareExchange, so a
        /// long-running retry sees every interleaved update.
        /// </summary>
        public event ListGuestMappedAliasesCompletedEventHandler ListGuestMappedAliasesCompleted {
            add {
                ListGuestMappedAliasesCompletedEventHandler e = ListGuestMappedAliasesCompletedEvent;
                ListGuestMappedAliasesCompletedEventHandler x;
                do {
                    x = e;
                    // A handler added while a list is being invoked elsewhere is not seen by that
                    // invocation, which holds the older immutable list.
                    ListGuestMappedAliasesCompletedEventHandler y = (ListGuestMappedAliasesCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ListGuestMappedAliasesCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ListGuestMappedAliasesCompletedEventHandler e = ListGuestMappedAliasesCompletedEvent;
                ListGuestMappedAliasesCompletedEventHandler x;
                do {
                    x = e;
                    ListGuestMappedAliasesCompletedEventHandler y = (ListGuestMappedAliasesCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ListGuestMappedAliasesCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// First of the credential events. Like the others it keeps its list only in its own
        /// backing field.
        /// </summary>
        public event ValidateCredentialsInGuestCompletedEventHandler ValidateCredentialsInGuestCompleted {
            add {
                ValidateCredentialsInGuestCompletedEventHandler e = ValidateCredentialsInGuestCompletedEvent;
                ValidateCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // No upper limit is placed on the list length; each add appends, including
                    // repeated copies of the same handler.
                    ValidateCredentialsInGuestCompletedEventHandler y = (ValidateCredentialsInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ValidateCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ValidateCredentialsInGuestCompletedEventHandler e = ValidateCredentialsInGuestCompletedEvent;
                ValidateCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    ValidateCredentialsInGuestCompletedEventHandler y = (ValidateCredentialsInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // After a successful exchange, e equals x by reference and the loop condition
                    // is false.
                    e = System.Threading.Interlocked.CompareExchange(ref ValidateCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Concurrent adds of the same handler from two threads both take effect, leaving two
        /// copies once both exchanges succeed.
        /// </summary>
        public event AcquireCredentialsInGuestCompletedEventHandler AcquireCredentialsInGuestCompleted {
            add {
                AcquireCredentialsInGuestCompletedEventHandler e = AcquireCredentialsInGuestCompletedEvent;
                AcquireCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // The cast here, as in every accessor, restores the specific handler type that
                    // Combine returns as the base Delegate type.
                    AcquireCredentialsInGuestCompletedEventHandler y = (AcquireCredentialsInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref AcquireCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                AcquireCredentialsInGuestCompletedEventHandler e = AcquireCredentialsInGuestCompletedEvent;
                AcquireCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    AcquireCredentialsInGuestCompletedEventHandler y = (AcquireCredentialsInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // If another thread removed the same handler first, this retry finds it
                    // absent, or finds a remaining duplicate and removes that.
                    e = System.Threading.Interlocked.CompareExchange(ref AcquireCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The remove accessor leaves the field untouched in memory if no handler matches, since
        /// the exchange writes back the identical reference.
        /// </summary>
        public event ReleaseCredentialsInGuestCompletedEventHandler ReleaseCredentialsInGuestCompleted {
            add {
                ReleaseCredentialsInGuestCompletedEventHandler e = ReleaseCredentialsInGuestCompletedEvent;
                ReleaseCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    ReleaseCredentialsInGuestCompletedEventHandler y = (ReleaseCredentialsInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ReleaseCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ReleaseCredentialsInGuestCompletedEventHandler e = ReleaseCredentialsInGuestCompletedEvent;
                ReleaseCredentialsInGuestCompletedEventHandler x;
                do {
                    x = e;
                    ReleaseCredentialsInGuestCompletedEventHandler y = (ReleaseCredentialsInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ReleaseCredentialsInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// First of the in-guest file and directory events; all of them use the same add and remove
        /// loops over their own fields.
        /// </summary>
        public event MakeDirectoryInGuestCompletedEventHandler MakeDirectoryInGuestCompleted {
            add {
                MakeDirectoryInGuestCompletedEventHandler e = MakeDirectoryInGuestCompletedEvent;
                MakeDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // The same handler instance may be attached to several of these events at
                    // once, because each field is combined independently.
                    MakeDirectoryInGuestCompletedEventHandler y = (MakeDirectoryInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref MakeDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                MakeDirectoryInGuestCompletedEventHandler e = MakeDirectoryInGuestCompletedEvent;
                MakeDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    MakeDirectoryInGuestCompletedEventHandler y = (MakeDirectoryInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Removing from an empty field gives Remove(null, value), which returns null,
                    // so unsubscribing from an event with no handlers leaves it empty.
                    e = System.Threading.Interlocked.CompareExchange(ref MakeDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Add and remove never reorder the handlers that stay behind in the list.
        /// </summary>
        public event DeleteFileInGuestCompletedEventHandler DeleteFileInGuestCompleted {
            add {
                DeleteFileInGuestCompletedEventHandler e = DeleteFileInGuestCompletedEvent;
                DeleteFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // The loop runs once when no other thread writes this field during the call,
                    // which makes that the usual case.
                    DeleteFileInGuestCompletedEventHandler y = (DeleteFileInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref DeleteFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                DeleteFileInGuestCompletedEventHandler e = DeleteFileInGuestCompletedEvent;
                DeleteFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    DeleteFileInGuestCompletedEventHandler y = (DeleteFileInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Removing the only copy of a handler that was added once returns null here,
                    // not an empty delegate.
                    e = System.Threading.Interlocked.CompareExchange(ref DeleteFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// The remove loop looks like the add loop, but it calls Remove, so swapping the two calls
        /// would invert the accessor.
        /// </summary>
        public event DeleteDirectoryInGuestCompletedEventHandler DeleteDirectoryInGuestCompleted {
            add {
                DeleteDirectoryInGuestCompletedEventHandler e = DeleteDirectoryInGuestCompletedEvent;
                DeleteDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // Adding a list that contains the current list, such as A+B onto A, gives
                    // A+A+B; nothing checks for overlap.
                    DeleteDirectoryInGuestCompletedEventHandler y = (DeleteDirectoryInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref DeleteDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                DeleteDirectoryInGuestCompletedEventHandler e = DeleteDirectoryInGuestCompletedEvent;
                DeleteDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    DeleteDirectoryInGuestCompletedEventHandler y = (DeleteDirectoryInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Of two copies of H separated by other handlers, as in H+A+H, one removal
                    // takes out the later one and leaves H+A.
                    e = System.Threading.Interlocked.CompareExchange(ref DeleteDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// The accessors hold no lock while building the new list, so handler construction never
        /// blocks other subscribers.
        /// </summary>
        public event MoveDirectoryInGuestCompletedEventHandler MoveDirectoryInGuestCompleted {
            add {
                MoveDirectoryInGuestCompletedEventHandler e = MoveDirectoryInGuestCompletedEvent;
                MoveDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // Both arguments to Combine are local references, so reading them again has no
                    // effect on the shared field until the exchange.
                    MoveDirectoryInGuestCompletedEventHandler y = (MoveDirectoryInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref MoveDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                MoveDirectoryInGuestCompletedEventHandler e = MoveDirectoryInGuestCompletedEvent;
                MoveDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    MoveDirectoryInGuestCompletedEventHandler y = (MoveDirectoryInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Comparing against x, not against a fresh read, is what detects a change made
                    // between this pass's read and its write.
                    e = System.Threading.Interlocked.CompareExchange(ref MoveDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Event subscription here is independent of any web service call in progress; the field
        /// changes immediately when the exchange succeeds.
        /// </summary>
        public event MoveFileInGuestCompletedEventHandler MoveFileInGuestCompleted {
            add {
                MoveFileInGuestCompletedEventHandler e = MoveFileInGuestCompletedEvent;
                MoveFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // Combine keeps value's own internal order when appending: adding B+C onto A
                    // places B before C.
                    MoveFileInGuestCompletedEventHandler y = (MoveFileInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref MoveFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                MoveFileInGuestCompletedEventHandler e = MoveFileInGuestCompletedEvent;
                MoveFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    MoveFileInGuestCompletedEventHandler y = (MoveFileInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // A removal that loses the race rebuilds from e, the latest list, so it cannot
                    // bring back handlers that another thread has just removed.
                    e = System.Threading.Interlocked.CompareExchange(ref MoveFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }

        /// <summary>
        /// Once both accessors have run for the same handler, the field's list is as it was before
        /// the add, unless other threads changed it meanwhile.
        /// </summary>
        public event CreateTemporaryFileInGuestCompletedEventHandler CreateTemporaryFileInGuestCompleted {
            add {
                CreateTemporaryFileInGuestCompletedEventHandler e = CreateTemporaryFileInGuestCompletedEvent;
                CreateTemporaryFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // y is built freshly on every pass, so a failed pass leaves nothing behind
                    // that later passes depend on.
                    CreateTemporaryFileInGuestCompletedEventHandler y = (CreateTemporaryFileInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CreateTemporaryFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CreateTemporaryFileInGuestCompletedEventHandler e = CreateTemporaryFileInGuestCompletedEvent;
                CreateTemporaryFileInGuestCompletedEventHandler x;
                do {
                    x = e;
                    CreateTemporaryFileInGuestCompletedEventHandler y = (CreateTemporaryFileInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // Remove matches by delegate equality, not by position, so the order of other
                    // handlers in the list does not matter for finding value.
                    e = System.Threading.Interlocked.CompareExchange(ref CreateTemporaryFileInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// Adding and then removing the same handler leaves the field at its prior reference only
        /// if that reference was null. Otherwise it holds a new delegate that has the same content
        /// as before.
        /// </summary>
        public event CreateTemporaryDirectoryInGuestCompletedEventHandler CreateTemporaryDirectoryInGuestCompleted {
            add {
                CreateTemporaryDirectoryInGuestCompletedEventHandler e = CreateTemporaryDirectoryInGuestCompletedEvent;
                CreateTemporaryDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // When x is null, Combine returns value itself, so the field then references
                    // the caller's own delegate instance.
                    CreateTemporaryDirectoryInGuestCompletedEventHandler y = (CreateTemporaryDirectoryInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref CreateTemporaryDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                CreateTemporaryDirectoryInGuestCompletedEventHandler e = CreateTemporaryDirectoryInGuestCompletedEvent;
                CreateTemporaryDirectoryInGuestCompletedEventHandler x;
                do {
                    x = e;
                    CreateTemporaryDirectoryInGuestCompletedEventHandler y = (CreateTemporaryDirectoryInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // A list reduced to a single handler is stored as that single delegate, which
                    // a later Remove of it turns into null.
                    e = System.Threading.Interlocked.CompareExchange(ref CreateTemporaryDirectoryInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
        
        /// <summary>
        /// The add and remove accessors for this event follow the same loops as all the earlier
        /// events in this class.
        /// </summary>
        public event ListFilesInGuestCompletedEventHandler ListFilesInGuestCompleted {
            add {
                ListFilesInGuestCompletedEventHandler e = ListFilesInGuestCompletedEvent;
                ListFilesInGuestCompletedEventHandler x;
                do {
                    x = e;
                    // Calls from any thread are allowed here, since the exchange alone decides
                    // which of several concurrent adds is applied first.
                    ListFilesInGuestCompletedEventHandler y = (ListFilesInGuestCompletedEventHandler)System.Delegate.Combine(x, value);
                    e = System.Threading.Interlocked.CompareExchange(ref ListFilesInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
            remove {
                ListFilesInGuestCompletedEventHandler e = ListFilesInGuestCompletedEvent;
                ListFilesInGuestCompletedEventHandler x;
                do {
                    x = e;
                    ListFilesInGuestCompletedEventHandler y = (ListFilesInGuestCompletedEventHandler)System.Delegate.Remove(x, value);
                    // When this exchange succeeds, the removal is visible to every later read of
                    // ListFilesInGuestCompletedEvent. A failure only triggers another pass with
                    // the newer list.
                    e = System.Threading.Interlocked.CompareExchange(ref ListFilesInGuestCompletedEvent, y, x);
                } while ((object)e != (object)x);
            }
        }
    }
}
