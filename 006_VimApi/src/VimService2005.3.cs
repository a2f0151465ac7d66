/*
 * Declares, as part of the partial VimService SOAP client class, twenty-six public Completed
 * events, each backed by its own delegate field of the matching handler type. Every add and remove
 * accessor updates its field without a lock. It reads the field, builds a new delegate with the
 * handler combined in or taken out, and publishes it with Interlocked.CompareExchange only if no
 * other thread changed the field in between, retrying otherwise. Each event touches only its own
 * field, so subscriptions to different events never contend with each other.
 */
namespace VimApi {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public event QueryPhysicalVsanDisksCompletedEventHandler QueryPhysicalVsanDisksCompleted {
            // The add accessor retries until its swap lands. It copies aay into current and builds
            // current + value. CompareExchange writes that into aay only if aay still holds the
            // copy, and it returns whatever it found either way.
            add {
                QueryPhysicalVsanDisksCompletedEventHandler current;
                // Delegates are immutable, so current + value allocates a new combined delegate
                // and leaves alone the one other threads may be reading. If two threads subscribe
                // at once, both read the same copy. One exchange succeeds; the other gets back a
                // different reference, loops, and combines onto the winner's delegate, so no
                // handler is lost.
                do { current = aay; } while (System.Threading.Interlocked.CompareExchange(ref aay, current + value, current) != current);
            }
            remove {
                QueryPhysicalVsanDisksCompletedEventHandler current;
                // current - value removes the last occurrence of value's invocation list. If value
                // was never subscribed, the result is current itself, the exchange succeeds at
                // once, and aay is unchanged.
                do { current = aay; } while (System.Threading.Interlocked.CompareExchange(ref aay, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryVsanObjectsCompletedEventHandler QueryVsanObjectsCompleted {
            // This is the same compare-and-swap subscription as above, but against aaz, so its
            // handler list is independent of every other event's list.
            add {
                QueryVsanObjectsCompletedEventHandler current;
                // When aaz is null, null + value yields value itself, so the first subscriber's
                // handler becomes the whole list.
                do { current = aaz; } while (System.Threading.Interlocked.CompareExchange(ref aaz, current + value, current) != current);
            }
            remove {
                QueryVsanObjectsCompletedEventHandler current;
                // Removing the only remaining handler makes current - value yield null, so aaz
                // goes back to null rather than holding an empty delegate.
                do { current = aaz; } while (System.Threading.Interlocked.CompareExchange(ref aaz, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryObjectsOnPhysicalVsanDiskCompletedEventHandler QueryObjectsOnPhysicalVsanDiskCompleted {
            add {
                QueryObjectsOnPhysicalVsanDiskCompletedEventHandler current;
                // Adding a null handler is a no-op: current + null yields current, so the exchange
                // writes the same reference back and aba does not change.
                do { current = aba; } while (System.Threading.Interlocked.CompareExchange(ref aba, current + value, current) != current);
            }
            remove {
                QueryObjectsOnPhysicalVsanDiskCompletedEventHandler current;
                // Removal uses the same retry loop as add, so a concurrent add and remove on aba
                // cannot overwrite each other's result.
                do { current = aba; } while (System.Threading.Interlocked.CompareExchange(ref aba, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event AbdicateDomOwnershipCompletedEventHandler AbdicateDomOwnershipCompleted {
            add {
                AbdicateDomOwnershipCompletedEventHandler current;
                // Subscribing the same handler twice stores it twice in abb, and a single remove
                // takes out only one copy.
                do { current = abb; } while (System.Threading.Interlocked.CompareExchange(ref abb, current + value, current) != current);
            }
            remove {
                AbdicateDomOwnershipCompletedEventHandler current;
                // Worked example: if abb holds h1, h2, h1 and h1 is removed, the last match goes
                // and abb becomes h1, h2.
                do { current = abb; } while (System.Threading.Interlocked.CompareExchange(ref abb, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryVsanStatisticsCompletedEventHandler QueryVsanStatisticsCompleted {
            add {
                QueryVsanStatisticsCompletedEventHandler current;
                // Worked example: thread A reads abc as null and builds hA, while thread B sets
                // abc to hB. A's exchange returns hB, not null, so A loops, reads hB, and stores
                // hB + hA.
                do { current = abc; } while (System.Threading.Interlocked.CompareExchange(ref abc, current + value, current) != current);
            }
            remove {
                QueryVsanStatisticsCompletedEventHandler current;
                // Reading abc once into current matters here. Both the subtraction and the
                // comparand come from the same copy, so a change made by another thread between
                // them is caught by the exchange and not silently overwritten.
                do { current = abc; } while (System.Threading.Interlocked.CompareExchange(ref abc, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event ReconfigureDomObjectCompletedEventHandler ReconfigureDomObjectCompleted {
            add {
                ReconfigureDomObjectCompletedEventHandler current;
                // current + value appends value after the existing handlers, so abd's list keeps
                // the order in which subscriptions succeeded.
                do { current = abd; } while (System.Threading.Interlocked.CompareExchange(ref abd, current + value, current) != current);
            }
            remove {
                ReconfigureDomObjectCompletedEventHandler current;
                // The loop never blocks. Under contention it only repeats the read, subtract and
                // exchange, so a remove on abd may run several times but ends once a swap
                // succeeds.
                do { current = abd; } while (System.Threading.Interlocked.CompareExchange(ref abd, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QuerySyncingVsanObjectsCompletedEventHandler QuerySyncingVsanObjectsCompleted {
            add {
                QuerySyncingVsanObjectsCompletedEventHandler current;
                // abe follows the same rules: null handlers change nothing, duplicates are kept,
                // and each successful exchange publishes a fully built delegate.
                do { current = abe; } while (System.Threading.Interlocked.CompareExchange(ref abe, current + value, current) != current);
            }
            remove {
                QuerySyncingVsanObjectsCompletedEventHandler current;
                // Removing a handler from abe that another thread removed first finds no match, so
                // the result equals current and the loop exits without a change.
                do { current = abe; } while (System.Threading.Interlocked.CompareExchange(ref abe, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event RunVsanPhysicalDiskDiagnosticsCompletedEventHandler RunVsanPhysicalDiskDiagnosticsCompleted {
            add {
                RunVsanPhysicalDiskDiagnosticsCompletedEventHandler current;
                // Each pass builds a new delegate before the exchange. A failed pass discards its
                // delegate, and only the one from the winning pass is stored in abf.
                do { current = abf; } while (System.Threading.Interlocked.CompareExchange(ref abf, current + value, current) != current);
            }
            remove {
                RunVsanPhysicalDiskDiagnosticsCompletedEventHandler current;
                // Removing from abf when it is null gives null - value, which is null, so the
                // exchange stores null again and exits.
                do { current = abf; } while (System.Threading.Interlocked.CompareExchange(ref abf, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event GetVsanObjExtAttrsCompletedEventHandler GetVsanObjExtAttrsCompleted {
            add {
                GetVsanObjExtAttrsCompletedEventHandler current;
                // The add on abg works like every other accessor here: read, combine, and
                // exchange, repeated until the stored reference matches the copy.
                do { current = abg; } while (System.Threading.Interlocked.CompareExchange(ref abg, current + value, current) != current);
            }
            remove {
                GetVsanObjExtAttrsCompletedEventHandler current;
                // Worked example: abg holds h1, h2; removing h2 leaves h1, and removing h1 after
                // that leaves null.
                do { current = abg; } while (System.Threading.Interlocked.CompareExchange(ref abg, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event ReconfigurationSatisfiableCompletedEventHandler ReconfigurationSatisfiableCompleted {
            add {
                ReconfigurationSatisfiableCompletedEventHandler current;
                // Combining a multicast value into abh appends its whole invocation list, so a
                // later remove of that same value must match the whole sequence to take it out.
                do { current = abh; } while (System.Threading.Interlocked.CompareExchange(ref abh, current + value, current) != current);
            }
            remove {
                ReconfigurationSatisfiableCompletedEventHandler current;
                // Removing a single handler that sits inside a combined value previously added to
                // abh takes out only that handler's last occurrence.
                do { current = abh; } while (System.Threading.Interlocked.CompareExchange(ref abh, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event CanProvisionObjectsCompletedEventHandler CanProvisionObjectsCompleted {
            add {
                CanProvisionObjectsCompletedEventHandler current;
                // CompareExchange compares references, not contents. The exchange on abi succeeds
                // only when abi still holds the exact delegate instance read into current.
                do { current = abi; } while (System.Threading.Interlocked.CompareExchange(ref abi, current + value, current) != current);
            }
            remove {
                CanProvisionObjectsCompletedEventHandler current;
                do { current = abi; } while (System.Threading.Interlocked.CompareExchange(ref abi, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event DeleteVsanObjectsCompletedEventHandler DeleteVsanObjectsCompleted {
            add {
                DeleteVsanObjectsCompletedEventHandler current;
                // abj is updated in the same lock-free way, so handlers can be added while other
                // threads are removing them.
                do { current = abj; } while (System.Threading.Interlocked.CompareExchange(ref abj, current + value, current) != current);
            }
            remove {
                DeleteVsanObjectsCompletedEventHandler current;
                do { current = abj; } while (System.Threading.Interlocked.CompareExchange(ref abj, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event UpgradeVsanObjectsCompletedEventHandler UpgradeVsanObjectsCompleted {
            add {
                UpgradeVsanObjectsCompletedEventHandler current;
                // The first successful add on abk replaces null with value; each later add appends
                // after the existing handlers.
                do { current = abk; } while (System.Threading.Interlocked.CompareExchange(ref abk, current + value, current) != current);
            }
            remove {
                UpgradeVsanObjectsCompletedEventHandler current;
                do { current = abk; } while (System.Threading.Interlocked.CompareExchange(ref abk, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryVsanObjectUuidsByFilterCompletedEventHandler QueryVsanObjectUuidsByFilterCompleted {
            add {
                QueryVsanObjectUuidsByFilterCompletedEventHandler current;
                // As with the other fields, concurrent adds to abl are all kept; none overwrites
                // another, because each retry recombines onto the latest value.
                do { current = abl; } while (System.Threading.Interlocked.CompareExchange(ref abl, current + value, current) != current);
            }
            remove {
                QueryVsanObjectUuidsByFilterCompletedEventHandler current;
                do { current = abl; } while (System.Threading.Interlocked.CompareExchange(ref abl, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryDisksForVsanCompletedEventHandler QueryDisksForVsanCompleted {
            add {
                QueryDisksForVsanCompletedEventHandler current;
                // The add on abm leaves abm unchanged when value is null.
                do { current = abm; } while (System.Threading.Interlocked.CompareExchange(ref abm, current + value, current) != current);
            }
            remove {
                QueryDisksForVsanCompletedEventHandler current;
                do { current = abm; } while (System.Threading.Interlocked.CompareExchange(ref abm, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event AddDisks_TaskCompletedEventHandler AddDisks_TaskCompleted {
            add {
                AddDisks_TaskCompletedEventHandler current;
                // abn starts the run of _Task-suffixed events, which use exactly the same
                // compare-and-swap accessors as the query events above.
                do { current = abn; } while (System.Threading.Interlocked.CompareExchange(ref abn, current + value, current) != current);
            }
            remove {
                AddDisks_TaskCompletedEventHandler current;
                // A remove on abn that matches nothing returns current and exits on the first
                // pass.
                do { current = abn; } while (System.Threading.Interlocked.CompareExchange(ref abn, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event InitializeDisks_TaskCompletedEventHandler InitializeDisks_TaskCompleted {
            add {
                InitializeDisks_TaskCompletedEventHandler current;
                // Duplicate subscriptions to abo are kept as separate entries in its list.
                do { current = abo; } while (System.Threading.Interlocked.CompareExchange(ref abo, current + value, current) != current);
            }
            remove {
                InitializeDisks_TaskCompletedEventHandler current;
                do { current = abo; } while (System.Threading.Interlocked.CompareExchange(ref abo, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event RemoveDisk_TaskCompletedEventHandler RemoveDisk_TaskCompleted {
            add {
                RemoveDisk_TaskCompletedEventHandler current;
                // abp, like every field here, is written only through the exchange, so no update
                // can overwrite another.
                do { current = abp; } while (System.Threading.Interlocked.CompareExchange(ref abp, current + value, current) != current);
            }
            remove {
                RemoveDisk_TaskCompletedEventHandler current;
                do { current = abp; } while (System.Threading.Interlocked.CompareExchange(ref abp, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event RemoveDiskMapping_TaskCompletedEventHandler RemoveDiskMapping_TaskCompleted {
            add {
                RemoveDiskMapping_TaskCompletedEventHandler current;
                // The add on abq appends value at the end of abq's list.
                do { current = abq; } while (System.Threading.Interlocked.CompareExchange(ref abq, current + value, current) != current);
            }
            remove {
                RemoveDiskMapping_TaskCompletedEventHandler current;
                do { current = abq; } while (System.Threading.Interlocked.CompareExchange(ref abq, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event UnmountDiskMapping_TaskCompletedEventHandler UnmountDiskMapping_TaskCompleted {
            add {
                UnmountDiskMapping_TaskCompletedEventHandler current;
                // Under contention the add loop on abr retries, and each pass recombines value
                // onto the latest delegate it reads.
                do { current = abr; } while (System.Threading.Interlocked.CompareExchange(ref abr, current + value, current) != current);
            }
            remove {
                UnmountDiskMapping_TaskCompletedEventHandler current;
                do { current = abr; } while (System.Threading.Interlocked.CompareExchange(ref abr, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event UpdateVsan_TaskCompletedEventHandler UpdateVsan_TaskCompleted {
            add {
                UpdateVsan_TaskCompletedEventHandler current;
                // abs follows the same pattern: read into current, combine, then compare and swap.
                do { current = abs; } while (System.Threading.Interlocked.CompareExchange(ref abs, current + value, current) != current);
            }
            remove {
                UpdateVsan_TaskCompletedEventHandler current;
                // Removing abs's last remaining handler sets abs back to null.
                do { current = abs; } while (System.Threading.Interlocked.CompareExchange(ref abs, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryHostStatusCompletedEventHandler QueryHostStatusCompleted {
            add {
                QueryHostStatusCompletedEventHandler current;
                // The add on abt keeps every concurrent subscriber, because a failed exchange
                // triggers a fresh read and recombination.
                do { current = abt; } while (System.Threading.Interlocked.CompareExchange(ref abt, current + value, current) != current);
            }
            remove {
                QueryHostStatusCompletedEventHandler current;
                do { current = abt; } while (System.Threading.Interlocked.CompareExchange(ref abt, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event EvacuateVsanNode_TaskCompletedEventHandler EvacuateVsanNode_TaskCompleted {
            add {
                EvacuateVsanNode_TaskCompletedEventHandler current;
                // abu uses the same lock-free add; a null value leaves it unchanged.
                do { current = abu; } while (System.Threading.Interlocked.CompareExchange(ref abu, current + value, current) != current);
            }
            remove {
                EvacuateVsanNode_TaskCompletedEventHandler current;
                do { current = abu; } while (System.Threading.Interlocked.CompareExchange(ref abu, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event RecommissionVsanNode_TaskCompletedEventHandler RecommissionVsanNode_TaskCompleted {
            add {
                RecommissionVsanNode_TaskCompletedEventHandler current;
                // abv appends handlers in the order their exchanges succeed.
                do { current = abv; } while (System.Threading.Interlocked.CompareExchange(ref abv, current + value, current) != current);
            }
            remove {
                RecommissionVsanNode_TaskCompletedEventHandler current;
                do { current = abv; } while (System.Threading.Interlocked.CompareExchange(ref abv, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event QueryOptionsCompletedEventHandler QueryOptionsCompleted {
            add {
                QueryOptionsCompletedEventHandler current;
                // The add on abw starts from null on the first subscription and then grows one
                // handler per add.
                do { current = abw; } while (System.Threading.Interlocked.CompareExchange(ref abw, current + value, current) != current);
            }
            remove {
                QueryOptionsCompletedEventHandler current;
                do { current = abw; } while (System.Threading.Interlocked.CompareExchange(ref abw, current - value, current) != current);
            }
        }
        
        /// <remarks/>
        public event UpdateOptionsCompletedEventHandler UpdateOptionsCompleted {
            add {
                UpdateOptionsCompletedEventHandler current;
                // abx is the final field in this run and follows the same rules as all the others
                // above.
                do { current = abx; } while (System.Threading.Interlocked.CompareExchange(ref abx, current + value, current) != current);
            }
            remove {
                UpdateOptionsCompletedEventHandler current;
                // Removing from abx uses the same retry loop: a stale copy fails the exchange and
                // is re-read.
                do { current = abx; } while (System.Threading.Interlocked.CompareExchange(ref abx, current - value, current) != current);
            }
        }
    }
}
