/*
 * Walks a directory tree from a starting path with a pool of worker threads and writes one
 * DetailsExt record for each visited entry to an output conveyer. Start handles the root, pushes
 * it onto a shared MainSource stack and launches the workers. Each worker runs the Main3 iterator,
 * which pops a directory node, reads its entries one at a time, asks the listener whether to skip
 * or omit each one, gathers details and security data, and descends into subdirectories. Errors on
 * single entries go to the listener and leave filtering flags on the record instead of stopping
 * the walk.
 */
namespace FSCRLib.DataCollectors.Snapshot
{
	using FSCRLib.Impl;
	using FSCRLib.NtApi.NativeStructures;
	using FSCRLib.ShareAnalysis;
	using FSCRLib.Streams.Util;
	using FSCRLib.UFunctions;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Text;
	using System.Threading;

	internal class Engine3
	{
		private ITreeTraverseListener listener;

		private string startingDirName;
		private Context[] context;
		private FILE_INFORMATION_CLASS infoClass = FILE_INFORMATION_CLASS.FileFullDirectoryInformation;
		private uint threadCount = 1;

		/// <summary>
		/// A strict UTF-8 encoder with no BOM that throws on characters it cannot encode;
		/// TestString uses it to find names that cannot be written.
		/// </summary>
		private UTF8Encoding utf8Encoding = new UTF8Encoding(false, true);

		public Engine3(string name)
		{
			startingDirName = name;
		}

		internal ITreeTraverseListener TreeTraverseListener
		{
			get
			{
				return listener;
			}
			set
			{
				listener = value;
			}
		}

		public uint ThreadCount
		{
			get
			{
				return threadCount;
			}
			set
			{
				threadCount = value;
			}
		}

		/// <summary>
		/// Prefers FileIdFullDirectoryInformation and falls back to FileFullDirectoryInformation. A
		/// class is rejected only when TestDir returns false, so any exception other than
		/// Win32Exception escapes to the caller.
		/// </summary>
		private FILE_INFORMATION_CLASS GetFileInfoClass()
		{
			foreach (FILE_INFORMATION_CLASS fc in new FILE_INFORMATION_CLASS[] { FILE_INFORMATION_CLASS.FileIdFullDirectoryInformation, FILE_INFORMATION_CLASS.FileFullDirectoryInformation })
			{
				if (TestDir(startingDirName, fc))
				{
					return fc;
				}
			}
			throw new ArgumentOutOfRangeException();
		}

		public void Start(string outputFileName, IOutputConveyer<DetailsExt> outputConveyer)
		{
			MainSource main = new MainSource(outputConveyer);
			Filtering filtering = Filtering.None;

			ITreeTraverseState treeTraverseState = new TreeTraversal1.SaclTraverseState();
			if (listener.OmitBranch(startingDirName))
			{
				// An omitted root is written with all four filter flags and no gathered data, and
				// nothing is pushed, so the workers started below find no work and end at once.
				outputConveyer.Write(new DetailsExt(new Details(startingDirName), Filtering.ChildrenFiltered | Filtering.BaseDataFiltered
					| Filtering.DaclFiltered | Filtering.SaclFiltered));
			}
			else
			{
				Details info = GatherInfo(treeTraverseState, startingDirName, out filtering);
				DirectoryNode3 root;
				try
				{
					FILE_INFORMATION_CLASS fc = GetFileInfoClass();

					root = new DirectoryNode3(startingDirName, (info.fileIdInfo == null ? 0 : (ulong)info.fileIdInfo.VolumeId),fc);
					root.TraverseState = treeTraverseState;
					// Reading Enumer opens the listing here, inside the try, so a directory that
					// cannot be listed is reported and marked ChildrenFiltered instead of failing
					// later in a worker.
					_ = root.Enumer;
					main.Put(root);
				}
				catch (Exception error)
				{
					filtering |= Filtering.ChildrenFiltered;
					listener.OnError(startingDirName, error);
				}

				try
				{
					// The root record is written even when setting up the listing failed. A write
					// failure is wrapped with the output file name and thrown before any worker
					// starts.
					outputConveyer.Write(new DetailsExt(info, filtering));
				}
				catch (Exception e)
				{
					throw new SnapshotOutputWriteException(outputFileName, e);
				}
			}
			// All workers share the same MainSource, so whichever worker is idle takes the next
			// pending directory.
			context = new Context[(int)threadCount];
			for (int i = 0; i < threadCount; i++)
			{
				context[i] = new Context(main, this);
				context[i].Start();
			}
		}

		public void Stop()
		{
			for (int i = 0; i < threadCount; i++)
			{
				if (context[i].IsAlive)
				{
					context[i].Stop();
				}
			}
		}

		public void WaitForEnd()
		{
			for (int i = 0; i < threadCount; i++)
			{
				context[i].Join();
			}
		}

		public bool WaitForEnd(int milliseconds)
		{
			bool res = true;
			int i = 0;
			while (i < threadCount)
			{
				// Joins each thread in turn with the full timeout, so the total wait can reach
				// threadCount times milliseconds. The &= operator still joins every thread, and
				// the result is true only if all of them ended.
				res &= context[i].Join(milliseconds);
				i++;
			}
			return res;
		}

		/// <summary>
		/// The main algorithms over the set of directories
		/// </summary>
		IEnumerator<DetailsExt> Main3(MainSource src, object id)
		{
			DirectoryNode3 item = null;
			ITreeTraverseState treeTraverseState = new TreeTraversal1.SaclTraverseState();
			while (true)
			{
				if (item == null)
				{
					// Count includes directories held by other workers, so an empty stack alone
					// does not end this worker. It polls every 100 ms while another worker may
					// still push subdirectories, and it quits only when nothing is pending or
					// held.
					while ((src.Count) > 0)
					{
						if (src.Get(id, out item))
						{
							break;
						}
						Thread.CurrentThread.Join(100);
					}
					if (item == null)
					{
						break;
					}
				}
				treeTraverseState = new TreeTraversal1.SaclTraverseState();
				// Each entry gets a fresh state one step further than its directory; e.g. a
				// directory at distance 2 gives its entries distance 3.
				treeTraverseState.SaclInheritanceDistance = item.TraverseState.SaclInheritanceDistance + 1;
				FindEnumerator2 en = item.Enumer;
				Filtering filtering = Filtering.None;
				string name = item.FullName;
				bool getResult = false;
				try
				{
					// A listing error is reported and then handled like the end of the directory.
					getResult = en.MoveNext();
				}
				catch (Exception error)
				{
					listener.OnError(name, error);
				}
				if (getResult)
				{
					FileIdFullDirInformation it = en.Current;
					if (it.FileName == ".")
					{
						continue;
					}
					else 
					if (it.FileName == "..")
					{
						continue;
					}
					string fullname = Funcs.Combine(name, it.FileName);
					// A name that strict UTF-8 rejects after escaping is skipped. Testing the full
					// path with throwOnError set raises the exception again, so the error is
					// reported against the full path.
					if (!TestString(it.FileName, false))
					{
						try
						{
							TestString(fullname, true);
							continue;
						}
						catch (Exception error)
						{
							listener.OnError(fullname, error);
							continue;
						}
					}
					// Out-of-bounds entries are dropped with no record, while omitted branches and
					// omitted objects are still written with every filter flag set and no details.
					if (!listener.CheckBounds(fullname))
					{
						continue;
					}
					if (listener.OmitBranch(fullname))
					{
						yield return new DetailsExt(new Details(fullname), Filtering.ChildrenFiltered | Filtering.BaseDataFiltered | Filtering.DaclFiltered | Filtering.SaclFiltered);
						continue;
					}

					filtering = Filtering.None;
					Details detail = GatherInfo(treeTraverseState, fullname, it, out filtering);
					// Setting full identifier of ntfs file
					detail.fileIdInfo = new FileIdInfo(item.VolumeId, it.FileId);
					if (listener.OmitObject(fullname, FSObject.GetObjProps(detail)))
					{
						yield return new DetailsExt(new Details(fullname), Filtering.ChildrenFiltered | Filtering.BaseDataFiltered | Filtering.DaclFiltered | Filtering.SaclFiltered);
						continue;
					}

					// An entry whose id matches a symlink or mount point on the ancestor chain is
					// skipped with no record, which stops cyclic descent.
					if (item.CheckJunctionLoop(detail.fileIdInfo))
					{
						continue;
					}

					if ((it.FileAttributes & (uint)FileAttributes.Directory) > 0)
					{
						// The current directory goes back on the shared stack, with its listing
						// position kept, before this worker descends, so this worker or another
						// one resumes the parent later.
						src.Put(item);
						try
						{
							if (DirectoryNode3.CheckSymLink(it))
							{
								// For a symlink or mount point, the child node records the entry's
								// id and the id that GetFileIdInfo returns; the second id later
								// sets its children's volume id.
								DirectoryNode3.ReparsePointData reparse = new DirectoryNode3.ReparsePointData(it.ReparseTag,
									detail.fileIdInfo, GetFileIdInfo(fullname, false));
								item = new DirectoryNode3(it.FileName, item, reparse);
							}
							else
							{
								item = new DirectoryNode3(it.FileName, item);
							}
							item.TraverseState = treeTraverseState;
							en = item.Enumer;
						}
						catch (Exception error)
						{
							// If the child cannot be opened, item becomes null so the next pass
							// takes fresh work, since the parent is already back on the stack. The
							// directory's own record is still emitted with ChildrenFiltered.
							item = null;
							filtering |= Filtering.ChildrenFiltered;
							listener.OnError(fullname, error);
						}
					}
					// The record is yielded after the child node is set up, so the next MoveNext
					// continues inside the child.
					yield return new DetailsExt(detail, filtering);
				}
				else
				{
					// At the end of the listing the enumerator is disposed and the node is
					// dropped; any parent was already pushed back when this node was entered.
					en.Dispose();
					item = null;
				}
			}
		}

		private static FileIdInfo GetFileIdInfo(string name, bool followReparse)
		{
			// Opens the path, reads its file information and builds a FileIdInfo, disposing the
			// handle before returning.
			using (FileInfoU fileInfo = new FileInfoU(name, followReparse))
			{
				return new FileIdInfo(fileInfo.FileInformation);
			}
		}

		/// <summary>
		/// Base data and security are gathered separately. A failure in the first yields a bare
		/// Details with BaseDataFiltered, a failure in the second sets both the DACL and SACL
		/// flags, and the flags are OR-ed together.
		/// </summary>
		private Details GatherInfo(ITreeTraverseState treeTraverseState, string name, FileIdFullDirInformation info, out Filtering filtering)
		{
			Details detail = null;
			filtering = Filtering.None;
			try
			{
				detail = ShareContent.CollectInfo(name, info);
			}
			catch (Exception error)
			{
				detail = new Details(name);
				filtering |= Filtering.BaseDataFiltered;
				listener.OnError(name, error);
			}

			Filtering securityFiltering;
			try
			{
				listener.InterceptSecurity(treeTraverseState, detail, out securityFiltering);
			}
			catch (Exception error)
			{
				securityFiltering = Filtering.DaclFiltered | Filtering.SaclFiltered;
				listener.OnError(name, error);
			}
			filtering |= securityFiltering;
			return detail;
		}

		/// <summary>
		/// Follows the same steps as the overload above but reads base data by opening the path
		/// itself; Start uses it for the root, which has no directory entry.
		/// </summary>
		private Details GatherInfo(ITreeTraverseState treeTraverseState, string name, out Filtering filtering)
		{
			Details detail = null;
			filtering = Filtering.None;
			FileInfoU fileInfo = null;
			try
			{
				fileInfo = new FileInfoU(name);
				detail = ShareContent.CollectInfo(fileInfo);
			}
			catch (Exception error)
			{
				detail = new Details(name);
				filtering |= Filtering.BaseDataFiltered;
				listener.OnError(name, error);
			}
			finally
			{
				if (fileInfo != null)
				{
					fileInfo.Dispose();
				}
			}

			Filtering securityFiltering;
			try
			{
				listener.InterceptSecurity(treeTraverseState, detail, out securityFiltering);
			}
			catch (Exception error)
			{
				securityFiltering = Filtering.DaclFiltered | Filtering.SaclFiltered;
				listener.OnError(name, error);
			}
			filtering |= securityFiltering;
			return detail;
		}

		/// <summary>
		/// Lists one entry with the given class. Only a Win32Exception with native code 124 rejects
		/// the class, and any other Win32Exception counts as success.
		/// </summary>
		private bool TestDir(string name, FILE_INFORMATION_CLASS fc)
		{
			try
			{
				using (FindEnumerator2 en = new FindEnumerator2(name, fc))
				{
					en.MoveNext();
				}
			}
			catch (Win32Exception error)
			{
				if (error.NativeErrorCode == 124)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false, or rethrows when throwOnError is set, when the escaped value contains
		/// characters that strict UTF-8 cannot encode.
		/// </summary>
		private bool TestString(string value, bool throwOnError)
		{
			try
			{
				utf8Encoding.GetBytes(Funcs.EscapeString(value));
			}
			catch (EncoderFallbackException)
			{
				if (throwOnError)
				{
					throw;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// One worker thread; exceptions that escape ThreadContent are only traced.
		/// </summary>
		class Context : ThreadWrapper
		{
			Engine3 parent;
			MainSource main;

			public Context(MainSource main, Engine3 parent)
			{
				this.parent = parent;
				this.main = main;
			}

			protected override void ThreadRun()
			{
				try
				{
					ThreadContent();
					return;
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Context init error {0}", e);
					return;
				}
			}

			private void ThreadContent()
			{
				// A private key that identifies this worker in MainSource's table of held nodes.
				object id = new object();
				try
				{
					IEnumerator<DetailsExt> src = parent.Main3(main, id);
					// Checks for a stop request between records. An output write failure is
					// reported through OnOutputError and ends only this worker.
					while (!IsStopRequested && src.MoveNext())
					{
						try
						{
							main.OutputConveyer.Write(src.Current);
						}
						catch (Exception e)
						{
							parent.listener.OnOutputError(e);
							break;
						}
					}
				}
				catch (Exception e)
				{
					parent.listener.OnError(parent.startingDirName, e);
				}
				finally
				{
					// Clears this worker's claim so that other workers polling Count can see the
					// walk has finished.
					main.Remove(id);
				}
				return;
			}
		}

		/// <summary>
		/// Shared work queue: s1 is a stack of directories waiting to be listed, and s2 maps each
		/// worker id to the node it last took. All access happens under syncRoot.
		/// </summary>
		class MainSource
		{
			Stack<DirectoryNode3> s1 = new Stack<DirectoryNode3>();
			Dictionary<object, DirectoryNode3> s2 = new Dictionary<object, DirectoryNode3>();
			object syncRoot = new object();
			IOutputConveyer<DetailsExt> outputConveyer;

			public MainSource(IOutputConveyer<DetailsExt> outputConveyer)
			{
				this.outputConveyer = outputConveyer;
			}

			public IOutputConveyer<DetailsExt> OutputConveyer
			{
				get
				{
					return outputConveyer;
				}
			}

			public void Put(DirectoryNode3 item)
			{
				lock (syncRoot)
				{
					s1.Push(item);
				}
			}

			public bool Get(object id, out DirectoryNode3 item)
			{
				lock (syncRoot)
				{
					// Taking new work first releases the caller's previous claim, so a worker's
					// finished node stops counting.
					s2.Remove(id);
					if (s1.Count == 0)
					{
						item = null;
						return false;
					}
					item = s1.Pop();
					s2.Add(id, item);
					return true;
				}
			}

			public void Remove(object id)
			{
				lock (syncRoot)
				{
					s2.Remove(id);
				}
			}

			public int Count
			{
				get
				{
					lock (syncRoot)
					{
						return s1.Count + s2.Count;
					}
				}
			}
		}
	}
}
