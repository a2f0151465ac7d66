/*
 * Sorts input too large for memory. GetSortedInput reads items and buffers them until their summed
 * size reaches the limit, then sorts each buffer with the comparer and appends it to a temporary
 * zip through BlockAccumulator. It returns a SortedZipInput that opens a reader over every entry
 * of that archive and merges them with ConveyerMerger using the same comparer. The caller must
 * dispose that input, which closes the readers and archive and then hands the temporary folder to
 * TempPathCleaner.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Ellavan.Common.Compression;
using FSCRLib.Streams.Util.Writers;
using FSCRLib.Streams.Util.Readers;

namespace FSCRLib.Streams.Util
{
	partial class ExternalSorter<T>
	{
		public ExternalSorter( int sizeLimit, IComparer<T> cmp, ISizeProvider sizeProvider, IBinarySerializer2<T> serializer )
		{
			this.maxSize = sizeLimit;
			this.cmp = cmp;
			this.sizeProvider = sizeProvider;
			this.serializer = serializer;
		}

		internal interface ISizeProvider
		{
			int GetSize(T o);
		}

		/// <summary>
		/// Counts every item as 1, which makes sizeLimit a maximum number of items per run.
		/// </summary>
		private sealed class UnitSizeProvider : ISizeProvider
		{
			public int GetSize( T s )
			{
				return 1;
			}
		}

		private sealed class SortedZipInput : ISortedInput
		{
			private ZipArchiveFile zipfile;
			private ICollection<ZipEntryReader3<T>> readers;
			private ConveyerMerger<T> conveyer;
			private IDisposable cleaner;

			internal SortedZipInput( string tempFilesDir, string tempFile, IBinarySerializer2<T> serializer, IComparer<T> cmp )
			{
				this.zipfile = new ZipArchiveFile(tempFile);
				this.readers = ExternalSorter<T>.OpenEntryReaders<T>(this.zipfile, serializer);

				ICollection<IInputProvider<T>> tmp = new List<IInputProvider<T>>();

				// Copied into a list of the interface type because ICollection<T> is invariant,
				// and ConveyerMerger takes IInputProvider<T> items.
				foreach( IInputProvider<T> provider in readers )
					tmp.Add( provider );			

				this.conveyer = new ConveyerMerger<T>(tmp, cmp);
				this.cleaner = new TempPathCleaner(tempFilesDir);
			}

			public IDisposableInputConveyer<T> CreateInput()
			{
				return this.conveyer.CreateInput();
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Readers and the archive are disposed before the cleaner, so the temp files are
			/// closed by the time their folder is handed to it.
			/// </summary>
			private void Dispose( bool disposing )
			{
				if (disposing)
				{
					foreach( ZipEntryReader3<T> reader in this.readers )
						reader.Dispose();

					if (this.zipfile != null)
						this.zipfile.Dispose();

					if (this.cleaner != null)
						this.cleaner.Dispose();
				}
			}
		}

		public ISortedInput GetSortedInput( string tempDir, IInputProvider<T> input )
		{
			// A random subfolder of tempDir gives each sort its own folder; it goes when the
			// returned SortedZipInput is disposed.
			string tempFilesDir = Funcs.Combine(tempDir, new string[] {System.IO.Path.GetRandomFileName()});
			Funcs.CreateDirectory(tempFilesDir);
			string tempFile = Funcs.Combine(tempFilesDir, new string[] {Resources.UserDataFileName1});

			BlockAccumulator<T> accumulator = new BlockAccumulator<T>(tempFile, serializer);
			try
			{
				accumulator.CompressionLevel = 1;
				
				List<T> list = new List<T>();
				ConveyerToReader<T> inputConveyer = new ConveyerToReader<T>(input);
				long sizeCounter = 0;

				foreach (T o in inputConveyer)
				{
					list.Add(o);
					sizeCounter += this.sizeProvider.GetSize(o);
					// A run is cut as soon as the summed size reaches maxSize. With
					// UnitSizeProvider and sizeLimit 3, seven items give sorted runs of 3, 3 and
					// 1, and a maxSize of zero or less cuts after every item.
					if (sizeCounter >= maxSize)
					{
						list.Sort(cmp);
						accumulator.WriteRange(list);
						list.Clear();
						sizeCounter = 0;
					}
				}
				// Writes the last partial run; empty input writes no items before Close.
				if (list.Count > 0)
				{
					list.Sort(cmp);
					accumulator.WriteRange(list);
					list.Clear();
				}
				accumulator.Close();
			}
			finally
			{
				accumulator.Dispose();
			}

			// Created only after the accumulator is closed and disposed, so the archive is
			// complete before it is reopened for reading.
			return new SortedZipInput(tempFilesDir, tempFile, serializer, cmp);
		}

		/// <summary>
		/// Builds one ZipEntryReader2 per entry of the archive. The archive is opened only to count
		/// entries and is closed again; the readers receive the file name instead.
		/// </summary>
		private static ICollection<IInputProvider<TItem>> CreateEntryReaders<TItem>( string fileName, IBinarySerializer2<TItem> serializer )
		{
			ICollection<IInputProvider<TItem>> readers = new List<IInputProvider<TItem>>();

			using (ZipArchiveFile zipfile = new ZipArchiveFile(fileName))
			{
				int i = 0;
				while (i < zipfile.EntriesCount)
				{
					ZipEntryReader2<TItem> reader = new ZipEntryReader2<TItem>(fileName, i, serializer);
					readers.Add(reader);
					++i;
				}
			}
			return readers;
		}

		/// <summary>
		/// Opens one ZipEntryReader3 per entry over the already open archive; on any failure, the
		/// readers opened so far are disposed and the exception is rethrown.
		/// </summary>
		private static ICollection<ZipEntryReader3<TItem>> OpenEntryReaders<TItem>( ZipArchiveFile zipFile, IBinarySerializer2<TItem> serializer )
		{
			ICollection<ZipEntryReader3<TItem>> readers = new List<ZipEntryReader3<TItem>>();
			ZipEntryReader3<TItem> reader = null;

			try
			{
				int i = 0;
				while (i < zipFile.EntriesCount)
				{
					reader = new ZipEntryReader3<TItem>(zipFile, i, serializer);
					readers.Add(reader);
					++i;
				}
			}
			catch( Exception )
			{
				if( reader != null )
					reader.Dispose();

				foreach(ZipEntryReader3<TItem> tmp in readers)
					tmp.Dispose();

				throw;
			}
			return readers;
		}

		private int maxSize;
		private IComparer<T> cmp;
		private ISizeProvider sizeProvider;
		private IBinarySerializer2<T> serializer;
	}
}
