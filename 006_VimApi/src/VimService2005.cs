/*
 * Gives the VimService SOAP client twenty-four public events. Each event's add and remove
 * accessors update one delegate field per event without taking a lock. Each accessor reads the
 * field and builds a new invocation list with Delegate.Combine or Delegate.Remove. It then
 * publishes that list with Interlocked.CompareExchange and retries whenever another thread changed
 * the field in between. The events share no state: each owns one field, so subscribing to one
 * never touches another. No call order is required; adds and removes from many threads may
 * interleave, and each one is applied exactly once.
 */
namespace VimApi {
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Both accessors follow one pattern: snapshot the field, compute a replacement delegate
        /// from that snapshot, then try to swap it in. Because of this, a handler added from any
        /// thread is not lost to a concurrent add or remove.
        /// </summary>
        public event UpgradeVmfsCompletedEventHandler UpgradeVmfsCompleted {
            add {
                // Snapshot of the current invocation list. Delegates are immutable, so this
                // reference stays a consistent list even if another thread replaces yb meanwhile.
                UpgradeVmfsCompletedEventHandler e = this.yb;
                UpgradeVmfsCompletedEventHandler x;
                do {
                    // x is the value this attempt expects to still find in yb. On a retry it
                    // becomes the newer value that CompareExchange returned.
                    x = e;
                    // Combine builds a new delegate and leaves x unchanged. With x null the result
                    // is value itself, and with value null it is x, so the first subscription
                    // needs no special case.
                    UpgradeVmfsCompletedEventHandler y = ((UpgradeVmfsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Writes y only if yb still holds x by reference, and returns what yb held.
                    // Example: two threads add A and B to an empty field. The first swaps in A;
                    // the second gets A back instead of null, loops, and swaps in A+B.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yb, y, x);
                }
                while (((object)e != (object)x));
            }
            // Unsubscribe mirrors subscribe, with Remove in place of Combine and the same retry
            // loop.
            remove {
                UpgradeVmfsCompletedEventHandler e = this.yb;
                UpgradeVmfsCompletedEventHandler x;
                do {
                    x = e;
                    // Remove drops the last occurrence of value: from A+B+A, removing A leaves
                    // A+B. Removing the only handler yields null. Removing one never added returns
                    // x itself, which is written back as the same reference.
                    UpgradeVmfsCompletedEventHandler y = ((UpgradeVmfsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // The loop test casts to object so it compares references, as CompareExchange
                    // does. The delegate == operator compares invocation lists, so an equal but
                    // distinct delegate would end the loop although no swap was made.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yb, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        /// <summary>
        /// Same lock-free pattern, using yc. Adds here never read or write any other event's field.
        /// </summary>
        public event UpgradeVmLayoutCompletedEventHandler UpgradeVmLayoutCompleted {
            add {
                UpgradeVmLayoutCompletedEventHandler e = this.yc;
                UpgradeVmLayoutCompletedEventHandler x;
                do {
                    x = e;
                    // Adding the same handler twice puts it in the list twice, so the combined
                    // delegate calls it twice.
                    UpgradeVmLayoutCompletedEventHandler y = ((UpgradeVmLayoutCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yc, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpgradeVmLayoutCompletedEventHandler e = this.yc;
                UpgradeVmLayoutCompletedEventHandler x;
                do {
                    x = e;
                    // Each removal undoes one addition: after two adds of the same handler, one
                    // remove still leaves one copy in yc.
                    UpgradeVmLayoutCompletedEventHandler y = ((UpgradeVmLayoutCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yc, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event QueryUnresolvedVmfsVolumeCompletedEventHandler QueryUnresolvedVmfsVolumeCompleted {
            add {
                QueryUnresolvedVmfsVolumeCompletedEventHandler e = this.yd;
                QueryUnresolvedVmfsVolumeCompletedEventHandler x;
                do {
                    x = e;
                    // Combine runs again on each retry because its input x changed. The y built by
                    // a failed attempt is dropped and never published.
                    QueryUnresolvedVmfsVolumeCompletedEventHandler y = ((QueryUnresolvedVmfsVolumeCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yd, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                QueryUnresolvedVmfsVolumeCompletedEventHandler e = this.yd;
                QueryUnresolvedVmfsVolumeCompletedEventHandler x;
                do {
                    x = e;
                    // When yd is null, Remove returns null. Unsubscribing from an empty event
                    // therefore leaves the field null, and the loop ends on its first pass.
                    QueryUnresolvedVmfsVolumeCompletedEventHandler y = ((QueryUnresolvedVmfsVolumeCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yd, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler ResolveMultipleUnresolvedVmfsVolumesCompleted {
            add {
                ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler e = this.ye;
                ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler x;
                do {
                    x = e;
                    // A null value passed to += leaves ye as it was: Combine returns x, and the
                    // exchange stores the same reference.
                    ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler y = ((ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.ye, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler e = this.ye;
                ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler x;
                do {
                    x = e;
                    ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler y = ((ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Remove with a null value also returns x, so -= null changes nothing but
                    // still performs one exchange.
                    e = System.Threading.Interlocked.CompareExchange(ref this.ye, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompleted {
            add {
                ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler e = this.yf;
                ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler x;
                do {
                    x = e;
                    ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler y = ((ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // CompareExchange returns yf's prior contents whether or not it wrote. e
                    // therefore serves both as the success test and as the next snapshot, and a
                    // retry needs no extra read.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yf, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler e = this.yf;
                ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler x;
                do {
                    x = e;
                    ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler y = ((ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // If another thread adds or removes between the read and the exchange, the
                    // loop recomputes from that newer list, so neither change overwrites the
                    // other.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yf, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UnmountForceMountedVmfsVolumeCompletedEventHandler UnmountForceMountedVmfsVolumeCompleted {
            add {
                UnmountForceMountedVmfsVolumeCompletedEventHandler e = this.yg;
                UnmountForceMountedVmfsVolumeCompletedEventHandler x;
                do {
                    x = e;
                    UnmountForceMountedVmfsVolumeCompletedEventHandler y = ((UnmountForceMountedVmfsVolumeCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // The exchange is atomic, so any read of yg sees either the old list or the
                    // new one, never a mix of both.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yg, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UnmountForceMountedVmfsVolumeCompletedEventHandler e = this.yg;
                UnmountForceMountedVmfsVolumeCompletedEventHandler x;
                do {
                    x = e;
                    // Remove matches handlers by equality, meaning the same method on the same
                    // target. A fresh delegate instance built from the same method and object
                    // therefore removes the earlier subscription.
                    UnmountForceMountedVmfsVolumeCompletedEventHandler y = ((UnmountForceMountedVmfsVolumeCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yg, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event RescanHbaCompletedEventHandler RescanHbaCompleted {
            add {
                RescanHbaCompletedEventHandler e = this.yh;
                RescanHbaCompletedEventHandler x;
                do {
                    x = e;
                    // Combine appends value after the handlers already in x, so the combined
                    // delegate calls them in subscription order.
                    RescanHbaCompletedEventHandler y = ((RescanHbaCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yh, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                RescanHbaCompletedEventHandler e = this.yh;
                RescanHbaCompletedEventHandler x;
                do {
                    x = e;
                    // When value is itself multicast, Remove takes it out only if its whole
                    // invocation list appears as one contiguous run in x. Otherwise x comes back
                    // unchanged.
                    RescanHbaCompletedEventHandler y = ((RescanHbaCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yh, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event RescanAllHbaCompletedEventHandler RescanAllHbaCompleted {
            add {
                RescanAllHbaCompletedEventHandler e = this.yi;
                RescanAllHbaCompletedEventHandler x;
                do {
                    x = e;
                    // Combining a multicast value appends all of its handlers, keeping their own
                    // order.
                    RescanAllHbaCompletedEventHandler y = ((RescanAllHbaCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yi, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                RescanAllHbaCompletedEventHandler e = this.yi;
                RescanAllHbaCompletedEventHandler x;
                do {
                    x = e;
                    // The loop repeats only while other threads keep changing yi. With no
                    // contention it runs once: one read, one Remove and one exchange.
                    RescanAllHbaCompletedEventHandler y = ((RescanAllHbaCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yi, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateSoftwareInternetScsiEnabledCompletedEventHandler UpdateSoftwareInternetScsiEnabledCompleted {
            add {
                UpdateSoftwareInternetScsiEnabledCompletedEventHandler e = this.yj;
                UpdateSoftwareInternetScsiEnabledCompletedEventHandler x;
                do {
                    x = e;
                    UpdateSoftwareInternetScsiEnabledCompletedEventHandler y = ((UpdateSoftwareInternetScsiEnabledCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // A failed exchange leaves yj untouched, so a losing thread never publishes a
                    // list built from a stale snapshot.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yj, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateSoftwareInternetScsiEnabledCompletedEventHandler e = this.yj;
                UpdateSoftwareInternetScsiEnabledCompletedEventHandler x;
                do {
                    x = e;
                    // y is null here when the last handler leaves. CompareExchange stores that
                    // null like any other reference, and the loop test still works because it
                    // compares references.
                    UpdateSoftwareInternetScsiEnabledCompletedEventHandler y = ((UpdateSoftwareInternetScsiEnabledCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yj, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler UpdateInternetScsiDiscoveryPropertiesCompleted {
            add {
                UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler e = this.yk;
                UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler y = ((UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // A stale first read of yk costs at most extra passes, because the exchange
                    // checks against the field's real current value.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yk, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler e = this.yk;
                UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler y = ((UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // The cast on Remove's result is needed because Remove returns the base
                    // Delegate type. Both operands share this handler type, so the result does
                    // too.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yk, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler UpdateInternetScsiAuthenticationPropertiesCompleted {
            add {
                UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler e = this.yl;
                UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    // Adding and then removing the same handler leaves yl with the same handlers
                    // as before, though not necessarily the same delegate instance.
                    UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler y = ((UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yl, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler e = this.yl;
                UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler y = ((UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Like the add path, a retry here starts from the list another thread just
                    // published, not from the accessor's first read.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yl, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiDigestPropertiesCompletedEventHandler UpdateInternetScsiDigestPropertiesCompleted {
            add {
                UpdateInternetScsiDigestPropertiesCompletedEventHandler e = this.ym;
                UpdateInternetScsiDigestPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    // Nothing here limits the list length: each add grows the list in ym by the
                    // number of handlers in value.
                    UpdateInternetScsiDigestPropertiesCompletedEventHandler y = ((UpdateInternetScsiDigestPropertiesCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.ym, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiDigestPropertiesCompletedEventHandler e = this.ym;
                UpdateInternetScsiDigestPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    // If the same handler was added several times, each -= removes one copy,
                    // starting with the most recent, until ym no longer holds it.
                    UpdateInternetScsiDigestPropertiesCompletedEventHandler y = ((UpdateInternetScsiDigestPropertiesCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.ym, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiAdvancedOptionsCompletedEventHandler UpdateInternetScsiAdvancedOptionsCompleted {
            add {
                UpdateInternetScsiAdvancedOptionsCompletedEventHandler e = this.yn;
                UpdateInternetScsiAdvancedOptionsCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiAdvancedOptionsCompletedEventHandler y = ((UpdateInternetScsiAdvancedOptionsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Exchanges on yn never contend with those on other fields, so subscribing
                    // here never makes another event's loop retry.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yn, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiAdvancedOptionsCompletedEventHandler e = this.yn;
                UpdateInternetScsiAdvancedOptionsCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiAdvancedOptionsCompletedEventHandler y = ((UpdateInternetScsiAdvancedOptionsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Removal from yn under contention behaves like the add path: the losing
                    // thread rebuilds from the returned list and tries again.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yn, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiIPPropertiesCompletedEventHandler UpdateInternetScsiIPPropertiesCompleted {
            add {
                UpdateInternetScsiIPPropertiesCompletedEventHandler e = this.yo;
                UpdateInternetScsiIPPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    // Combine allocates a new invocation list on every pass, retries included, so
                    // the cost of an add grows with the number of handlers already in yo.
                    UpdateInternetScsiIPPropertiesCompletedEventHandler y = ((UpdateInternetScsiIPPropertiesCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yo, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiIPPropertiesCompletedEventHandler e = this.yo;
                UpdateInternetScsiIPPropertiesCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiIPPropertiesCompletedEventHandler y = ((UpdateInternetScsiIPPropertiesCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Unsubscribing from yo allocates a new, shorter list only when value is
                    // found; otherwise the same reference is exchanged back.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yo, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiNameCompletedEventHandler UpdateInternetScsiNameCompleted {
            add {
                UpdateInternetScsiNameCompletedEventHandler e = this.yp;
                UpdateInternetScsiNameCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiNameCompletedEventHandler y = ((UpdateInternetScsiNameCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Each successful exchange on yp publishes a complete list, so handlers
                    // subscribed from different threads all end up in it.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yp, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiNameCompletedEventHandler e = this.yp;
                UpdateInternetScsiNameCompletedEventHandler x;
                do {
                    x = e;
                    // Removing a handler that differs from the only one in yp returns that same
                    // list. Only an exact match empties yp to null.
                    UpdateInternetScsiNameCompletedEventHandler y = ((UpdateInternetScsiNameCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yp, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateInternetScsiAliasCompletedEventHandler UpdateInternetScsiAliasCompleted {
            add {
                UpdateInternetScsiAliasCompletedEventHandler e = this.yq;
                UpdateInternetScsiAliasCompletedEventHandler x;
                do {
                    x = e;
                    // With three concurrent adds on yq, the slowest thread may loop three times:
                    // once for each of the other two exchanges that land first, and once more to
                    // succeed.
                    UpdateInternetScsiAliasCompletedEventHandler y = ((UpdateInternetScsiAliasCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yq, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateInternetScsiAliasCompletedEventHandler e = this.yq;
                UpdateInternetScsiAliasCompletedEventHandler x;
                do {
                    x = e;
                    UpdateInternetScsiAliasCompletedEventHandler y = ((UpdateInternetScsiAliasCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // A remove racing an add of the same handler on yq ends up correct either way.
                    // If the add lands first, the remove takes it out on retry; if the remove
                    // lands first, it finds nothing and the add then puts the handler in.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yq, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event AddInternetScsiSendTargetsCompletedEventHandler AddInternetScsiSendTargetsCompleted {
            add {
                AddInternetScsiSendTargetsCompletedEventHandler e = this.yr;
                AddInternetScsiSendTargetsCompletedEventHandler x;
                do {
                    x = e;
                    // Subscribed delegates stay referenced from yr, keeping their targets
                    // reachable until they are removed.
                    AddInternetScsiSendTargetsCompletedEventHandler y = ((AddInternetScsiSendTargetsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yr, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                AddInternetScsiSendTargetsCompletedEventHandler e = this.yr;
                AddInternetScsiSendTargetsCompletedEventHandler x;
                do {
                    x = e;
                    AddInternetScsiSendTargetsCompletedEventHandler y = ((AddInternetScsiSendTargetsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Removing from yr returns a new list, which the exchange publishes only if no
                    // other thread changed yr since the snapshot.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yr, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event RemoveInternetScsiSendTargetsCompletedEventHandler RemoveInternetScsiSendTargetsCompleted {
            add {
                RemoveInternetScsiSendTargetsCompletedEventHandler e = this.ys;
                RemoveInternetScsiSendTargetsCompletedEventHandler x;
                do {
                    x = e;
                    RemoveInternetScsiSendTargetsCompletedEventHandler y = ((RemoveInternetScsiSendTargetsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Subscriptions to ys are applied in whatever order their exchanges succeed,
                    // which under contention may differ from the order the += calls began.
                    e = System.Threading.Interlocked.CompareExchange(ref this.ys, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                RemoveInternetScsiSendTargetsCompletedEventHandler e = this.ys;
                RemoveInternetScsiSendTargetsCompletedEventHandler x;
                do {
                    x = e;
                    RemoveInternetScsiSendTargetsCompletedEventHandler y = ((RemoveInternetScsiSendTargetsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // When the handler is absent, the exchange on ys still succeeds with the
                    // unchanged reference, so the loop ends after one pass.
                    e = System.Threading.Interlocked.CompareExchange(ref this.ys, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event AddInternetScsiStaticTargetsCompletedEventHandler AddInternetScsiStaticTargetsCompleted {
            add {
                AddInternetScsiStaticTargetsCompletedEventHandler e = this.yt;
                AddInternetScsiStaticTargetsCompletedEventHandler x;
                do {
                    x = e;
                    AddInternetScsiStaticTargetsCompletedEventHandler y = ((AddInternetScsiStaticTargetsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Combine here works on the snapshot x, not on yt, so another thread's
                    // concurrent write cannot corrupt the list being built.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yt, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                AddInternetScsiStaticTargetsCompletedEventHandler e = this.yt;
                AddInternetScsiStaticTargetsCompletedEventHandler x;
                do {
                    x = e;
                    AddInternetScsiStaticTargetsCompletedEventHandler y = ((AddInternetScsiStaticTargetsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // Unsubscribing twice from yt after a single add removes the handler once; the
                    // second Remove finds nothing and leaves the list as it is.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yt, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event RemoveInternetScsiStaticTargetsCompletedEventHandler RemoveInternetScsiStaticTargetsCompleted {
            add {
                RemoveInternetScsiStaticTargetsCompletedEventHandler e = this.yu;
                RemoveInternetScsiStaticTargetsCompletedEventHandler x;
                do {
                    x = e;
                    // The first add to an empty yu stores value itself, because Combine with a
                    // null first argument returns value.
                    RemoveInternetScsiStaticTargetsCompletedEventHandler y = ((RemoveInternetScsiStaticTargetsCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yu, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                RemoveInternetScsiStaticTargetsCompletedEventHandler e = this.yu;
                RemoveInternetScsiStaticTargetsCompletedEventHandler x;
                do {
                    x = e;
                    // If yu held only value, the field returns to null, the same state as before
                    // any subscription.
                    RemoveInternetScsiStaticTargetsCompletedEventHandler y = ((RemoveInternetScsiStaticTargetsCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yu, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event EnableMultipathPathCompletedEventHandler EnableMultipathPathCompleted {
            add {
                EnableMultipathPathCompletedEventHandler e = this.yv;
                EnableMultipathPathCompletedEventHandler x;
                do {
                    x = e;
                    // yv is written only through this exchange, so an add is visible in the field
                    // only after the loop has exited.
                    EnableMultipathPathCompletedEventHandler y = ((EnableMultipathPathCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yv, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                EnableMultipathPathCompletedEventHandler e = this.yv;
                EnableMultipathPathCompletedEventHandler x;
                do {
                    x = e;
                    // The loop ends only after a pass in which yv still held the snapshot at the
                    // time of the exchange, so a remove is never built on an outdated list.
                    EnableMultipathPathCompletedEventHandler y = ((EnableMultipathPathCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yv, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event DisableMultipathPathCompletedEventHandler DisableMultipathPathCompleted {
            add {
                DisableMultipathPathCompletedEventHandler e = this.yw;
                DisableMultipathPathCompletedEventHandler x;
                do {
                    x = e;
                    // On a first-pass success for yw, e equals x and the loop runs exactly once.
                    DisableMultipathPathCompletedEventHandler y = ((DisableMultipathPathCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yw, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                DisableMultipathPathCompletedEventHandler e = this.yw;
                DisableMultipathPathCompletedEventHandler x;
                do {
                    x = e;
                    // Repeated retries on yw mean other threads keep publishing, so each retry
                    // reflects at least one other completed add or remove.
                    DisableMultipathPathCompletedEventHandler y = ((DisableMultipathPathCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yw, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event SetMultipathLunPolicyCompletedEventHandler SetMultipathLunPolicyCompleted {
            add {
                SetMultipathLunPolicyCompletedEventHandler e = this.yx;
                SetMultipathLunPolicyCompletedEventHandler x;
                do {
                    x = e;
                    SetMultipathLunPolicyCompletedEventHandler y = ((SetMultipathLunPolicyCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    // Handlers in yx are called in the order they were combined, whatever order
                    // their subscribers' threads started.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yx, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                SetMultipathLunPolicyCompletedEventHandler e = this.yx;
                SetMultipathLunPolicyCompletedEventHandler x;
                do {
                    x = e;
                    SetMultipathLunPolicyCompletedEventHandler y = ((SetMultipathLunPolicyCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    // After Remove, handlers left in yx keep their relative order; only the
                    // matched run is dropped.
                    e = System.Threading.Interlocked.CompareExchange(ref this.yx, y, x);
                }
                while (((object)e != (object)x));
            }
        }

        public event UpdateHppMultipathLunPolicyCompletedEventHandler UpdateHppMultipathLunPolicyCompleted {
            add {
                UpdateHppMultipathLunPolicyCompletedEventHandler e = this.yy;
                UpdateHppMultipathLunPolicyCompletedEventHandler x;
                do {
                    x = e;
                    // yy follows the same rules as every event above: one field, Combine on add,
                    // and a reference-checked exchange with retry.
                    UpdateHppMultipathLunPolicyCompletedEventHandler y = ((UpdateHppMultipathLunPolicyCompletedEventHandler)(System.Delegate.Combine(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yy, y, x);
                }
                while (((object)e != (object)x));
            }
            remove {
                UpdateHppMultipathLunPolicyCompletedEventHandler e = this.yy;
                UpdateHppMultipathLunPolicyCompletedEventHandler x;
                do {
                    x = e;
                    // Unsubscribing from yy completes once the exchange succeeds against the list
                    // it was computed from, with no lock held at any point.
                    UpdateHppMultipathLunPolicyCompletedEventHandler y = ((UpdateHppMultipathLunPolicyCompletedEventHandler)(System.Delegate.Remove(x, value)));
                    e = System.Threading.Interlocked.CompareExchange(ref this.yy, y, x);
                }
                while (((object)e != (object)x));
            }
        }
    }
}
