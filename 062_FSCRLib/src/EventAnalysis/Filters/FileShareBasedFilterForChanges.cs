/*
 * For each incoming file system event, looks up details of the object at the event's path, caches
 * them per path, sets the event's object type from them, and then rewrites, splits or drops the
 * event. Mangle collects the details through FileInfoU and ShareContent.CollectInfo. It then picks
 * one of four handlers, depending on whether details were found and whether the event succeeded.
 * The found-and-succeeded handler turns events close to the object's creation time into Adds, or
 * expands them through ChangeTypeToModify or ChangeTypeToAdd. Those two build one event per
 * property from TryGetModifiedValueFromFileDetails, which reads security descriptors through
 * GetSecurityInfo. Errors from collection, security reads and the handlers are passed to the error
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Holds only the buffer size and the error handler; the per-path cache lives in the
    /// FilterCoreImpl that CreateFilterCore builds.
    /// </summary>
    internal class FileShareBasedFilterForChanges : AlteringFilter2<FsEvent>
    {
        private readonly int bufferSize;
        private readonly ErrorHandler1 errorHandler;

        public FileShareBasedFilterForChanges(int b, ErrorHandler1 e)
        {
            bufferSize = b;
            errorHandler = e;
        }

        protected override FilterCore CreateFilterCore()
        {
            // Each call builds a core with its own empty path cache, so cached details are not
            // shared between cores.
            return new FilterCoreImpl(bufferSize, errorHandler);
        }

        #region Nested type: FilterCoreImpl

        private sealed class FilterCoreImpl : FilterCore
        {
            /// <summary>
            /// Keyed by object path with an ordinal case-insensitive comparer, so paths that differ
            /// only in letter case share one entry. A path whose collection failed is never pushed,
            /// so it is looked up again on its next event.
            /// </summary>
            private readonly HashedBuffer<string, Details> buffer;
            private readonly ErrorHandler1 errorHandler;

            public FilterCoreImpl(int b, ErrorHandler1 e)
            {
                buffer = new HashedBuffer<string, Details>(b, StringComparer.OrdinalIgnoreCase);
                errorHandler = e;
            }

            public override IEnumerable<FsEvent> Mangle(FsEvent e)
            {
                FileInfoU shareInfo = null;

                if (e == null)
                {
                    throw new ArgumentNullException("e");
                }

                // The trimmed path serves as the cache key, the path given to FileInfoU and the
                // path reported to the error handler. A null result leaves nothing to look up, so
                // the event yields EmptyResult.
                var path = Funcs.RemoveTrailingSlash(e.ObjectPath);

                if (path == null)
                {
                    return EmptyResult;
                }

                Details details = null;

                try
                {
                    // Collection runs only on a cache miss. A FileNotFoundException is swallowed
                    // without a report, and any other failure goes to the error handler. In both
                    // cases nothing is pushed, so details stays null and the event takes a
                    // missing-object handler.
                    if (!buffer.Contains(path))
                    {
                        try
                        {
                            // The FileInfoU is disposed as soon as CollectInfo returns; only the
                            // collected Details is kept in the cache.
                            using (shareInfo = new FileInfoU(path, true))
                            {
                                buffer.Push(path, ShareContent.CollectInfo(shareInfo));
                            }
                        }
                        catch (FileNotFoundException)
                        {
                        }
                        catch (Exception collectException)
                        {
                            errorHandler.ProceedError(collectException, path);
                        }
                    }

                    // Checking the cache again, instead of tracking whether the push succeeded,
                    // covers both a hit from an earlier event and a push made just above.
                    if (buffer.Contains(path))
                    {
                        details = buffer.Get(path);
                        // ObjectType is overwritten only when details were found; otherwise the
                        // event keeps the type it arrived with.
                        e.ObjectType = details.DetailsType.ToString();
                    }

                    // Dispatch first splits on found or missing object, then on successful or
                    // failed event.
                    if (details == null)
                    {
                        return e.IsSuccess ? ProcessEventIfFileObjectInfoIsMissingSuccess(e) : ProcessEventIfFileObjectInfoIsMissingFailed(e);
                    }

                    return e.IsSuccess ? ProcessEventIfFileObjectInfoIsFoundSuccess(e, details) : ProcessEventIfFileObjectInfoIsFoundFailed(e, details);
                }
                catch (Exception ex)
                {
                    // This catch also covers exceptions thrown inside the four handlers, so the
                    // event returned here may already have its ObjectType or ChangeType changed.
                    Tracer.TraceFormatInfo(TraceLevel.Level100, "Exception occurred at filtering object {0} with error {1}", e.ObjectPath, ex);
                    errorHandler.ProceedError(ex, path);

                    // if event was a None or a Read and the exception occurred we can drop it
                    // not to make misleading and false-positive alerts
                    return e.ChangeType == ChangeType.Read || e.ChangeType == ChangeType.None
                               ? EmptyResult
                               : GetTrivialResult(e);
                }
            }

            /// <summary>
            /// File object is missing but event is success
            /// may be file was passed as a parameter along with drag
            /// so we can't obtain info about modified attributes
            /// we suppose what all event properties are changed
            /// </summary>
            private IEnumerable<FsEvent> ProcessEventIfFileObjectInfoIsMissingSuccess(FsEvent e)
            {
                // With no object found there are no values to read. A Modify gets only the
                // full-change marker, because ChangeTypeToModify is called with null details. None
                // and Read yield EmptyResult. Remove, Add and every other type go through
                // GetTrivialResult.
                switch (e.ChangeType)
                {
                    case ChangeType.Modify:
                        return ChangeTypeToModify(e, null);
                    case ChangeType.Remove:
                        return GetTrivialResult(e);
                    case ChangeType.None:
                    case ChangeType.Read:
                        return EmptyResult;
                    case ChangeType.Add:
                        return GetTrivialResult(e);
                    default:
                        return GetTrivialResult(e);
                }
            }

            /// <summary>
            /// File object is missing and event was failed
            /// we must send only failed events
            /// any other can mislead the NAT
            /// </summary>
            private IEnumerable<FsEvent> ProcessEventIfFileObjectInfoIsMissingFailed(FsEvent e)
            {
                // Only failed events reach here. RemoveFailed and all unlisted types go through
                // GetTrivialResult, while None and ReadFailed yield EmptyResult.
                switch (e.ChangeType)
                {
                    case ChangeType.RemoveFailed:
                        {
                            return GetTrivialResult(e);
                        }
                    case ChangeType.None:
                    case ChangeType.ReadFailed:
                        {
                            return EmptyResult;
                        }
                    default:
                        return GetTrivialResult(e);
                }
            }

            /// <summary>
            /// File object is found and event is success
            /// we compare event date with creation date of the object
            /// to decide whether it was an add or a modify
            /// </summary>
            private IEnumerable<FsEvent> ProcessEventIfFileObjectInfoIsFoundSuccess(FsEvent e, Details details)
            {
                switch (e.ChangeType)
                {
                    case ChangeType.Modify:
                        // File is created just before with 1 second tolerance
                        if (Math.Abs(details.LastCreated.Ticks - e.When.Ticks) <= 10000000)
                        {
                            return ChangeTypeToAdd(e, details);
                        }
                        return ChangeTypeToModify(e, details);

                    case ChangeType.Remove:
                        // File is created after the Remove event
                        if (details.LastCreated <= e.When)
                        {
                            return ChangeTypeToModify(e, details);
                        }
                        return GetTrivialResult(e);
                    case ChangeType.None:
                    case ChangeType.Read:
                        // File is created just before with 1 second tolerance
                        if (Math.Abs(details.LastCreated.Ticks - e.When.Ticks) <= 10000000)
                        {
                            return ChangeTypeToAdd(e, details);
                        }
                        return EmptyResult;
                    case ChangeType.Add:
                        return GetTrivialResult(e);
                    default:
                        return GetTrivialResult(e);
                }
            }

            /// <summary>
            /// File object is found and event was failed
            /// we must send only failed events
            /// any other can mislead the NAT
            /// </summary>
            private IEnumerable<FsEvent> ProcessEventIfFileObjectInfoIsFoundFailed(FsEvent e, Details details)
            {
                // details is not read here; each change type gets the same outcome as in the
                // missing-object failed handler.
                switch (e.ChangeType)
                {
                    case ChangeType.RemoveFailed:
                        {
                            return GetTrivialResult(e);
                        }
                    case ChangeType.None:
                    case ChangeType.ReadFailed:
                        {
                            return EmptyResult;
                        }
                    default:
                        return GetTrivialResult(e);
                }
            }

            /// <summary>
            /// File or Directory object is found
            /// we compare event dates with creation dates of share item
            /// to make sure what event is really on item and no on not-existed item
            /// </summary>
            private IEnumerable<FsEvent> ChangeTypeToModify(FsEvent e, Details details)
            {
                // A modify with no properties gets the "EllavanFull" marker, so at least one
                // property can be resolved from the details.
                e.ChangeType = ChangeType.Modify;

                // The marker is added before the null check below, so the trivial result for a
                // missing object carries it too. ChangeType is already Modify for every caller,
                // whatever the event arrived as.
                if (e.Details.Count == 0)
                {
                    var propFact = new FsDetail
                    {
                        PropName = "EllavanFull"
                    };

                    e.Details.Add(propFact);
                    Tracer.TraceFormatInfo(TraceLevel.Level100, "Modified event for object {0} contains no properties. Full flag is set. Event is: {1}", e.ChangeType, e.ToString());
                }


                if (details == null)
                {
                    return GetTrivialResult(e);
                }

                var results = new List<FsEvent>();

                // One output event is made per incoming property whose value can be read from
                // details. Each clone holds a single detail with only PropName and the current
                // value as NewVal; the incoming detail's OldVal and NewVal are not carried over.
                // Example: details named Size and an unknown name give one Size event, and the
                // unknown name is skipped.
                foreach (var detail in e.Details)
                {
                    var newDetail = new FsDetail { PropName = detail.PropName };
                    // This initial value is never used, because TryGetModifiedValueFromFileDetails
                    // assigns the out parameter on every path.
                    var value = newDetail.NewVal;

                    if (!TryGetModifiedValueFromFileDetails(details, newDetail.PropName, out value))
                    {
                        continue;
                    }

                    newDetail.NewVal = value;
                    var newEvent = (FsEvent)e.Clone();
                    newEvent.Details.Clear();
                    newEvent.Details.Add(newDetail);
                    results.Add(newEvent);
                }

                // If no property could be resolved, the input event is returned instead of
                // nothing.
                if (results.Count == 0)
                {
                    return GetTrivialResult(e);
                }

                return results;
            }

            private IEnumerable<FsEvent> ChangeTypeToAdd(FsEvent e, Details details)
            {
                // ChangeType is set before the null check, so even the trivial result is an Add.
                e.ChangeType = ChangeType.Add;
                string propertyName = null;

                // For an Add, every property listed for the object's type is emitted, not only
                // those in the event. Each resolvable property becomes a clone with OldVal null
                // and the current value as NewVal. PropertySplitter.SplitSecurity may turn that
                // clone into several events, and all of them are added to results.
                var results = new List<FsEvent>();
                
                if (details == null)
                {
                    return GetTrivialResult(e);
                }

                // All string constants are known constants
                foreach (var s in FSObject.SnapshotObjectProperties(details.DetailsType.ToString()))
                {
                    propertyName = s;
                    var fsDetail = new FsDetail
                    {
                        PropName = propertyName,
                        OldVal = null
                    };

                    var newValue = fsDetail.NewVal;

                    if (!TryGetModifiedValueFromFileDetails(details, propertyName, out newValue))
                    {
                        continue;
                    }

                    fsDetail.NewVal = newValue;

                    var newEvent = (FsEvent)e.Clone();
                    newEvent.Details.Clear();
                    newEvent.Details.Add(fsDetail);

                    results.AddRange(PropertySplitter.SplitSecurity(newEvent));
                }

                // As in ChangeTypeToModify, an empty result falls back to the input event.
                if (results.Count == 0)
                {
                    return GetTrivialResult(e);
                }

                return results;
            }

            /// <summary>
            /// We need to produce modify events from file details
            /// this method produce data from details according to property name
            /// </summary>
            private bool TryGetModifiedValueFromFileDetails(Details details, string propertyName, out string result)
            {
                // Names are matched with ordinal, case-sensitive equality. Every permission
                // property yields the whole descriptor formatted under FullSD, while the detail
                // built by the caller keeps the name that was asked for. True is returned even
                // when GetSecurityInfo gives null; false, with a null result, comes only for names
                // not handled here.
                if (propertyName == EventProperties.Size)
                {
                    result = FSObject.WellKnownPropertiesToString(propertyName, details.Size);
                }
                else if (PropertyProcessor.IsPermissionProperty(propertyName))
                {
                    var description = GetSecurityInfo(details);
                    result = FSObject.WellKnownPropertiesToString(EventProperties.FullSD, description);
                }
                else if (propertyName == EventProperties.Attributes)
                {
                    result = FSObject.WellKnownPropertiesToString(propertyName, details.Attributes);
                }
                else if (propertyName == EventProperties.LastAccessTime)
                {
                    result = FSObject.WellKnownPropertiesToString(propertyName, details.LastAccessed);
                }
                else if (propertyName == EventProperties.CreationTime)
                {
                    result = FSObject.WellKnownPropertiesToString(propertyName, details.LastCreated);
                }
                else if (propertyName == "EllavanFull")
                {
                    // The full-change marker resolves to the object's last-modified time.
                    result = FSObject.WellKnownPropertiesToString(propertyName, details.LastModified);
                }
                else
                {
                    result = null;
                    return false;
                }

                return true;
            }

            private byte[] GetSecurityInfo(Details details)
            {
                var path = details.FullPath;
                // All sections are requested first; All includes Audit, which the retry below
                // leaves out.
                var needSecurityFlags = System.Security.AccessControl.AccessControlSections.All;

                System.Security.AccessControl.RawSecurityDescriptor rawSecurityDesriptor = null;

                FileSecurityU files = null;

                try
                {
                    try
                    {
                        files = SecurityInterceptor.OpenSecurity(path, needSecurityFlags, false);
                        rawSecurityDesriptor = files.RawSd;
                    }
                    catch (System.ComponentModel.Win32Exception syscallException)
                    {
                        // The narrowed set is Access, Owner and Group, that is, All without Audit.
                        // It is assigned on any Win32Exception, but only native error 1314 leads
                        // to a second open; other codes are rethrown to the outer catch.
                        needSecurityFlags = System.Security.AccessControl.AccessControlSections.Access
                                            | System.Security.AccessControl.AccessControlSections.Owner
                                            | System.Security.AccessControl.AccessControlSections.Group;

                        if (syscallException.NativeErrorCode == 1314)
                        {
                            files = SecurityInterceptor.OpenSecurity(path, needSecurityFlags, false);
                            rawSecurityDesriptor = files.RawSd;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one from the retry, is reported and leaves
                    // rawSecurityDesriptor null. The method then returns null, and the caller
                    // still emits the property.
                    errorHandler.ProceedError(ex, path);
                }
                finally
                {
                    // Whichever open succeeded is disposed here, after its RawSd has been read.
                    if (files != null)
                    {
                        files.Dispose();
                    }
                }


                if (rawSecurityDesriptor != null)
                {
                    return SecurityInterceptor.ConvertSecurity(rawSecurityDesriptor);
                }

                return null;
            }
        }

        #endregion

    }
}
