/*
 * Checks reads from a navigable data set by writing each record several times in a row and
 * comparing the copies when reading. AppendRecord writes every record repeatableRecordCount times.
 * GetNextRecord reads the same number of records, returns the first one and raises
 * ReadDataNotEquals if any copy differs under the comparer. The factory wraps each set its inner
 * factory creates. Positioning, end of file, flushing and disposal go straight to the wrapped set,
 * so positions count physical records, not groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
	public class CheckedDataSetFactory<T, TParameter> : IDataSetFactory<T, TParameter>
	{
		/// <summary>
		/// This handler is attached when Create runs. Changing it afterwards does not affect data
		/// sets that were already created.
		/// </summary>
		public EventHandler ReadDataNotEquals { get; set; }
		private readonly IDataSetFactory<T, TParameter> m_Subject;
		private readonly uint m_RepeatableRecordCount;
		private readonly IEqualityComparer<T> m_Comparer;

		#region Constructor

		public CheckedDataSetFactory(IDataSetFactory<T, TParameter> subject, IEqualityComparer<T> comparer,
			uint repeatableRecordCount)
		{
			m_Subject = subject;
			m_RepeatableRecordCount = repeatableRecordCount;
			m_Comparer = comparer;
		}

		#endregion

		/// <summary>
		/// The inner set is created with the caller's ownsStream. The wrapper is created with owns
		/// set to true, so disposing the returned set also disposes the inner one.
		/// </summary>
		public INavigableDataSet<T,long> Create(TParameter parameter,
			Stream stream, Encoding encoding, DataSetTraits traits, bool ownsStream)
		{
			var checkedDataSet = new CheckedDataSet<T, long>(
				m_Subject.Create(parameter, stream, encoding, traits, ownsStream),
				m_Comparer, m_RepeatableRecordCount, true);

			if (ReadDataNotEquals != null)
				checkedDataSet.ReadDataNotEquals += ReadDataNotEquals;

			return checkedDataSet;
		}
	} // CheckedDataSetFactory

	public sealed class CheckedDataSet<T, TPosition> : INavigableDataSet<T,TPosition>
	{
		private readonly INavigableDataSet<T, TPosition> m_Subject;
	    private readonly bool m_Owns;
		private readonly uint m_RepeatableRecordCount;
		private readonly IEqualityComparer<T> m_Comparer;

        #region Construcrors

        public CheckedDataSet( INavigableDataSet<T, TPosition> subject, IEqualityComparer<T> comparer, uint repeatableRecordCount,
            bool owns)
		{
			if (subject == null)
				throw new ArgumentNullException("subject");

			if (comparer == null)
				throw new ArgumentNullException("comparer");

			// A count of zero would make the loop bound m_RepeatableRecordCount - 1 wrap around to
			// uint.MaxValue.
			if (repeatableRecordCount < 1)
				throw new ArgumentException("repeatableRecordCount must be more then 0.", "repeatableRecordCount");

		    m_Subject = subject;
		    m_Owns = owns;
			m_Comparer = comparer;
			m_RepeatableRecordCount = repeatableRecordCount;
		}

		#endregion

        #region Additional INavigable<T, TPosition> interface members - to avoid ambibuous binding
        
        public event EventHandler ReadDataNotEquals;

        private void RaiseReadDataNotEquals()
        {
            var handlers = ReadDataNotEquals;
            if (handlers != null)
                handlers(this, EventArgs.Empty);
        }

        #endregion

		/// <summary>
		/// With a count of 3 this reads three records, returns the first and compares the other two
		/// with it. After a mismatch the comparisons stop, but the remaining copies are still read,
		/// so the next call starts at the next group.
		/// </summary>
		public T GetNextRecord()
		{
			bool isEquals = true;
			T record = m_Subject.GetNextRecord();
			for (uint index = 0; index < m_RepeatableRecordCount - 1; ++index)
			{
				T repChecked = m_Subject.GetNextRecord();

				if (isEquals && !m_Comparer.Equals(record, repChecked))
					isEquals = false;
			}

			if (!isEquals)
				RaiseReadDataNotEquals();

			return record;
		}

		/// <summary>
		/// Writes the record one time plus repeatableRecordCount - 1 more times, which is the group
		/// size GetNextRecord reads.
		/// </summary>
		public void AppendRecord(T record)
		{
			m_Subject.AppendRecord(record);
			for (uint index = 0; index < m_RepeatableRecordCount - 1; ++index)
				m_Subject.AppendRecord(record);
		}

        #region Other

		public bool IsEof()
		{
			return m_Subject.IsEof();
		}

		public TPosition GetPosition()
		{
			return m_Subject.GetPosition();
		}

		public void SetPosition(TPosition position)
		{
			m_Subject.SetPosition(position);
		}

        public void MoveToBegin()
        {
            m_Subject.MoveToBegin();
        }

        public void MoveToEnd()
        {
            m_Subject.MoveToEnd();
        }

        public void Flush()
		{
			m_Subject.Flush();
		}

		public bool AutoFlush
		{
			get { return m_Subject.AutoFlush;  }
			set { m_Subject.AutoFlush = value; }
		}

		/// <summary>
		/// The wrapped set is disposed only when this wrapper was created as its owner.
		/// </summary>
		public void Dispose()
		{
			if (m_Owns)
				m_Subject.Dispose();
		}
        #endregion
    } // CheckedDataSet
}
