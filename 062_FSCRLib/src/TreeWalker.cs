/*
 * Walks a directory tree once for each key of ExtraMasks, sending what it finds to an output
 * conveyer. TreeWalker holds the pieces every pass shares: the ACL tuner, the omit list, the error
 * handler, the filtered ACL sections and the stop-on-error flag. For each key, StartTraversing
 * builds an Engine3, a TreePathConverter, a SecurityInterceptor and a TreeTraversal1 listener,
 * starts the engine and polls it until it ends or must stop. TraverseFileTree runs this on the
 * calling thread. TraverseFileTreeAsync only returns the wrapper, and the work happens later in
 * ThreadRun.
 */
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Impl;
using FSCRLib.Omits;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace FSCRLib
{
	internal class TreeWalker
	{
		/// <summary>
		/// Holds the arguments for one traversal. StartTraversing is called directly by
		/// TraverseFileTree or through ThreadRun for the asynchronous variant.
		/// </summary>
		private sealed class ThreadFromSimpleProc : ThreadWrapper
		{
			private readonly TreeWalker wkr;

			private string rootPath;

			private readonly IDictionary<string, HashSet20<string>> ExtraMasks;

			private readonly IDictionary<string, HashSet20<string>> ExtraOmits;

			private readonly IOutputConveyer<DetailsExt> startOut;

			private readonly SecurityInterceptor.TuneMode ModeTune;

			private readonly uint MaxThreadCount;

			internal ThreadFromSimpleProc(TreeWalker w, string rp, IDictionary<string, HashSet20<string>> masks, IDictionary<string, HashSet20<string>> omits, IOutputConveyer<DetailsExt> output, SecurityInterceptor.TuneMode modeTune, uint maxThreadCount)
			{
				wkr = w;
				rootPath = rp;
				ExtraMasks = masks;
				ExtraOmits = omits;
				startOut = output;
				ModeTune = modeTune;
				MaxThreadCount = maxThreadCount;
			}

			/// <summary>
			/// If a stop is already requested, nothing runs. Any exception that escapes
			/// StartTraversing is only traced here and is not rethrown.
			/// </summary>
			protected override void ThreadRun()
			{
				try
				{
					if (!base.IsStopRequested)
					{
						StartTraversing();
					}
				}
				catch (Exception x)
				{
					Tracer.TraceFormatInfo("Exception was occurred. DERTAIL: {0}", new object[1] { x });
				}
			}

			internal void StartTraversing()
			{
				// Each key is a separate pass over the same rootPath. ExtraOmits must contain the
				// same key, or its indexer throws KeyNotFoundException.
				foreach (string mask in ExtraMasks.Keys)
				{
					string omitMasksToString = string.Join("; ", new List<string>(ExtraMasks[mask].Keys).ToArray());
					Tracer.TraceFormatInfo("Start folder scanning: {0}. Masks: {1}. Omits: {2}.", omitMasksToString, mask, rootPath);
					string omitOmitMasksToString = string.Join("; ", new List<string>(ExtraOmits[mask].Keys).ToArray());
					Tracer.TraceFormatInfo("Host: {0}. User: {1}", mask, omitOmitMasksToString);
					Engine3 engine = new Engine3(mask);
					// The same converter goes to the interceptor, the listener and engine.Start,
					// so all three of them work with one path translation and one output.
					TreePathConverter converter = new TreePathConverter(startOut, mask, ExtraMasks[mask].Keys);
					SecurityInterceptor securityInterceptor = new SecurityInterceptor(wkr.tuner, wkr.eh2, ModeTune, converter);
					securityInterceptor.FilteredAcSections = wkr.FilteredAcSections;
					engine.TreeTraverseListener = new TreeTraversal1(rootPath, ExtraOmits[mask].Keys, wkr.el, converter, wkr.eh2, securityInterceptor);
					engine.ThreadCount = MaxThreadCount;
					// Takes the first entry of this key's mask set, so an empty set throws here,
					// outside the try below.
					wkr.eh2.OnRootChange(new List<string>(ExtraMasks[mask].Keys)[0]);
					try
					{
						bool isStopped = false;
						engine.Start(rootPath, converter);
						// Polls every 100 ms. It leaves when the engine finishes, when a stop is
						// requested, or, in Check mode with StopCheckOnMaxError set, when the
						// error handler reports that its maximum count was reached.
						while (!base.IsStopRequested)
						{
							if (engine.WaitForEnd(100))
							{
								break;
							}
							if (wkr.StopCheckOnMaxError && ModeTune == SecurityInterceptor.TuneMode.Check && wkr.eh2.IncorrectAuditErrorMaxReached)
							{
								isStopped = true;
								break;
							}
						}
						// An external stop ends the whole foreach, so any remaining keys are
						// skipped.
						if (base.IsStopRequested)
						{
							engine.Stop();
							Tracer.TraceFormatInfo("Folder scanning was stopped: {0}", omitMasksToString);
							break;
						}
						// Reaching the error limit abandons only this key. The continue skips the
						// "finished" trace and moves on to the next key.
						if (isStopped)
						{
							engine.Stop();
							Tracer.TraceFormatInfo("Folder scanning was stopped by maximum errors is reached: {0}", omitMasksToString);
							continue;
						}
					}
					catch (SnapshotOutputWriteException sowx)
					{
						wkr.eh2.ProceedError(sowx);
						break;
					}
					catch (Exception e2)
					{
						wkr.eh2.ProceedError(e2, omitMasksToString);
					}
					Tracer.TraceFormatInfo("Folder scanning has finished: {0}", omitMasksToString);
				}
			}
		}

		/// <summary>
		/// Copied into each pass's SecurityInterceptor when that pass is set up.
		/// </summary>
		private AccessControlSections sac;

		/// <summary>
		/// Consulted only in the polling loop, and only when the tune mode is Check.
		/// </summary>
		private bool stopCheckOnMaxError;

		private readonly SystemAclTuner2 tuner;

		private readonly OmitCollectList el;

		private readonly ErrorHandler2 eh2;

		public AccessControlSections FilteredAcSections
		{
			get
			{
				return sac;
			}
			set
			{
				sac = value;
			}
		}

		public bool StopCheckOnMaxError
		{
			get
			{
				return stopCheckOnMaxError;
			}
			set
			{
				stopCheckOnMaxError = value;
			}
		}

		public TreeWalker(SystemAclTuner2 tuner, OmitCollectList el, ErrorHandler2 eh2)
		{
			this.tuner = tuner;
			this.el = el;
			this.eh2 = eh2;
		}

		/// <summary>
		/// Wraps the FSObject output in a TreeTraverseOutput and returns the wrapper without
		/// traversing anything.
		/// </summary>
		internal ThreadWrapper TraverseFileTreeAsync(string rootPath, IDictionary<string, HashSet20<string>> ExtraMasks, IDictionary<string, HashSet20<string>> ExtraOmits, IOutputConveyer<FSObject> output, SecurityInterceptor.TuneMode tuneMode, uint maxThreadCount)
		{
			TreeTraverseOutput startOut = new TreeTraverseOutput(output);
			return new ThreadFromSimpleProc(this, rootPath, ExtraMasks, ExtraOmits, startOut, tuneMode, maxThreadCount);
		}

		/// <summary>
		/// Runs every pass on the calling thread. Exceptions that StartTraversing does not handle
		/// reach the caller, because ThreadRun's catch is not involved.
		/// </summary>
		internal void TraverseFileTree(string rootPath, IDictionary<string, HashSet20<string>> ExtraMasks, IDictionary<string, HashSet20<string>> ExtraOmits, IOutputConveyer<FSObject> output, SecurityInterceptor.TuneMode tuneMode, uint maxThreadCount)
		{
			TreeTraverseOutput startOut = new TreeTraverseOutput(output);
			ThreadFromSimpleProc threadFromSimpleProc = new ThreadFromSimpleProc(this, rootPath, ExtraMasks, ExtraOmits, startOut, tuneMode, maxThreadCount);
			threadFromSimpleProc.StartTraversing();
		}
	}
}
