/*
 * Rewrites descriptor-change events in the stream. For events whose BaseEvent is a
 * W2k8FileSecurityEvent, Mangle uses SddlParser to replace SID strings in the old and new SDDL
 * text. It then builds raw descriptors from the results. Other events return true untouched. A
 * 4670 event whose descriptors contain "MM0N" returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.EventAnalysis.Filters;

namespace FSCRLib.EventAnalysis
{
    class W2k8SecurityEventFilter : AlteringFilter<FileEvent>
    {
        /// <summary>
        /// The core is built once in the constructor, and the same instance with its single
        /// SddlParser is returned on every CreateFilterCore call.
        /// </summary>
        FilterCore core;

        public W2k8SecurityEventFilter(NameResolver memList)
        {
            core = new FilterCore(memList);
        }

        protected override IFilterCore CreateFilterCore()
        {
            return core;
        }

        private class FilterCore : IFilterCore
        {
            private SddlParser parser;

            public FilterCore(NameResolver memList)
            {
                parser = new SddlParser(memList);
            }

            public bool Mangle(ref FileEvent fileEvent)
            {
                W2k8FileSecurityEvent backend = fileEvent.BaseEvent as W2k8FileSecurityEvent;
                if (backend == null)
                {
                    return true;
                }

                if (fileEvent.EventId == 4670 && IsJustAttributes(backend))
                {
                    return false;
                }

                try
                {
                    string outSd, outSa;
                    // If either replacement fails, the ArgumentException lands in the catch below
                    // before either raw descriptor is set. The failure is only traced, and Mangle
                    // still returns true.
                    if (!parser.TryReplaceSidStrings(backend.NewSd, out outSd)
                        || !parser.TryReplaceSidStrings(backend.OldSd, out outSa))
                        throw new ArgumentException();

                    backend.NewRawSd = new RawSecurityDescriptor(outSd);
                    backend.OldRawSd = new RawSecurityDescriptor(outSa);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Something was wrong with sddl strings: {0} or {1}, exception: {2}, event: {3}",
                        backend.OldSd, backend.NewSd, ex, backend.EventId);
                }

                return true;
            }

            static bool IsJustAttributes(W2k8FileSecurityEvent securityEvent)
            {
                // The search ignores case, so a match in either the old or the new descriptor is
                // enough.
                if (securityEvent.OldSd.IndexOf("MM0N", StringComparison.OrdinalIgnoreCase) != -1
                    || securityEvent.NewSd.IndexOf("MM0N", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
