/*
 * Marks audit nodes as archive-only when their source object has been registered in a per-kind
 * set. Callers fill each set through a write-only property; each assignment replaces that set's
 * contents. Build then sets the IsArchiveOnly attribute to true on the node when the source is in
 * the matching set. Membership uses each dictionary's default equality, which is reference
 * identity unless the source type overrides Equals. Network info and account sources have no
 * override here, so building them leaves the node unchanged.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive
{
	public class ActivityRecordNodeExcludeAttributesBuilder : ActivityRecordNodeDefaultAttributesBuilder
	{
		public ActivityRecordNodeExcludeAttributesBuilder()
		{}

		/// <summary>
		/// Looks up the attribute name once for the class, so every node gets the same name.
		/// </summary>
		static readonly string IsArchiveOnlyAttribute = Names.CommonNames.IsArchiveOnly;

		public override void Build(IACNode node, IReadOnlyActivityRecord source)
		{
			base.Build(node, source);

            // For example, if record R was assigned through IsArchiveOnlyRecords, Build(node, R)
            // sets the attribute to true. Any other record leaves the node untouched; the
            // attribute is never set to false.
            SetIsArchivedOnlyAttribute(node, source, _isArchiveOnlyActivityRecords);
        }

		public override void Build(IACNode node, IReadOnlyPropertyChange source)
		{
			base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchivedOnlyPropertyChanges);
        }

		public override void Build(IACNode node, IReadOnlyPropertyMultipleChange source)
		{
			base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchivedOnlyPropertyMultipleChanges);
        }

        public override void Build(IACNode node, IReadOnlyPropertyValue source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchiveOnlyPropertyValues);
        }

        public override void Build(IACNode node, IReadOnlyDynamicPropertyChange source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchivedOnlyDynamicPropertyChanges);
        }

        public override void Build(IACNode node, IReadOnlyPropertyNameChange source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchivedOnlyPropertyNameChanges);
        }

        public override void Build(IACNode node, IReadOnlyAttemptPropertyChange source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchiveOnlyAttemptPropertyChanges);
        }

        public override void Build(IACNode node, IReadOnlyPropertyNameValue source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchiveOnlyNameValueProperties);
        }

        public override void Build(IACNode node, IReadOnlyPropertyErrorCauseMessage source)
        {
            base.Build(node, source);

            SetIsArchivedOnlyAttribute(node, source, _isArchiveOnlyPropertyErrorCauseMessages);
        }

		/// <summary>
		/// Each setter clears its set, then loads the new values. Assigning [a, b] and then [c]
		/// leaves only c, and an empty sequence leaves the set empty. A null value clears the set
		/// and then throws when it is enumerated.
		/// </summary>
		public IEnumerable<IReadOnlyActivityRecord> IsArchiveOnlyRecords { set { FillCollection(_isArchiveOnlyActivityRecords, value); } }

		public IEnumerable<IReadOnlyPropertyChange> IsArchiveOnlyPropertyChanges { set { FillCollection(_isArchivedOnlyPropertyChanges, value); } }

		public IEnumerable<IReadOnlyPropertyMultipleChange> IsArchiveOnlyPropertyMultipleChanges { set { FillCollection(_isArchivedOnlyPropertyMultipleChanges, value); } }

        public IEnumerable<IReadOnlyPropertyValue> IsArchiveOnlyPropertyValues { set { FillCollection(_isArchiveOnlyPropertyValues, value); } }

        public IEnumerable<IReadOnlyDynamicPropertyChange> IsArchiveOnlyDynamicPropertyChanges { set { FillCollection(_isArchivedOnlyDynamicPropertyChanges, value); } }

        public IEnumerable<IReadOnlyAttemptPropertyChange> IsArchiveOnlyAttemptPropertyChanges { set { FillCollection(_isArchiveOnlyAttemptPropertyChanges, value); } }
		
		public IEnumerable<IReadOnlyPropertyNameChange> IsArchiveOnlyPropertyNameChanges { set { FillCollection(_isArchivedOnlyPropertyNameChanges, value); } }

		public IEnumerable<IReadOnlyPropertyNameValue> IsArchiveOnlyNameValueProperties { set { FillCollection(_isArchiveOnlyNameValueProperties, value); } }
		
		public IEnumerable<IReadOnlyPropertyErrorCauseMessage> IsArchiveOnlyPropertyErrorCauseMessages { set { FillCollection(_isArchiveOnlyPropertyErrorCauseMessages, value); } }

		static void SetIsArchivedOnlyAttribute(IACNode node)
		{
            // The only write of the attribute, always with the value true. Nothing in this class
            // removes it or resets it.
            node.SetAttribute(IsArchiveOnlyAttribute, true);
		}

		static void SetIsArchivedOnlyAttribute<T>(IACNode node, T source, IDictionary<T, T> collection)
		{
			// A null node is skipped without error. A null source makes the dictionary lookup
			// throw ArgumentNullException.
			if(node != null && collection.ContainsKey(source))
                SetIsArchivedOnlyAttribute(node);
        }

		/// <summary>
		/// Lazily yields the Value of each pair. Since every key is stored as its own value, this
		/// gives back the registered items themselves.
		/// </summary>
		static IEnumerable<T> MakeUniqueValues<T>(IEnumerable<KeyValuePair<T, T>> item)
		{
            foreach (var value in item)
                yield return value.Value;
        }

		static void FillCollection<T>(IDictionary<T, T> collection, IEnumerable<T> source)
		{
			collection.Clear();

			foreach(T key in source)
			{
			    // Skips repeats, because Dictionary.Add throws on an existing key. For example,
			    // [a, a, b] is stored as {a, b}.
			    if(collection.ContainsKey(key))
					continue;

				collection.Add(key, key);
			}
		}

		/// <summary>
		/// One set per overridden source kind, each storing an item as both key and value. The
		/// field references never change; only their contents are replaced, through the setters
		/// above.
		/// </summary>
		readonly IDictionary<IReadOnlyActivityRecord, IReadOnlyActivityRecord>  _isArchiveOnlyActivityRecords 					= new Dictionary<IReadOnlyActivityRecord, IReadOnlyActivityRecord>();
		readonly IDictionary<IReadOnlyPropertyChange, IReadOnlyPropertyChange>  _isArchivedOnlyPropertyChanges 					= new Dictionary<IReadOnlyPropertyChange, IReadOnlyPropertyChange>();
		readonly IDictionary<IReadOnlyAttemptPropertyChange, IReadOnlyAttemptPropertyChange>  _isArchiveOnlyAttemptPropertyChanges = new Dictionary<IReadOnlyAttemptPropertyChange, IReadOnlyAttemptPropertyChange>();
        readonly IDictionary<IReadOnlyPropertyMultipleChange, IReadOnlyPropertyMultipleChange>  _isArchivedOnlyPropertyMultipleChanges 		= new Dictionary<IReadOnlyPropertyMultipleChange, IReadOnlyPropertyMultipleChange>();
        readonly IDictionary<IReadOnlyDynamicPropertyChange, IReadOnlyDynamicPropertyChange>  _isArchivedOnlyDynamicPropertyChanges 		= new Dictionary<IReadOnlyDynamicPropertyChange, IReadOnlyDynamicPropertyChange>();
		readonly IDictionary<IReadOnlyPropertyNameChange, IReadOnlyPropertyNameChange>  _isArchivedOnlyPropertyNameChanges 						= new Dictionary<IReadOnlyPropertyNameChange, IReadOnlyPropertyNameChange>();
		readonly IDictionary<IReadOnlyPropertyValue, IReadOnlyPropertyValue>  _isArchiveOnlyPropertyValues 											= new Dictionary<IReadOnlyPropertyValue, IReadOnlyPropertyValue>();
        readonly IDictionary<IReadOnlyPropertyNameValue, IReadOnlyPropertyNameValue>  _isArchiveOnlyNameValueProperties 					= new Dictionary<IReadOnlyPropertyNameValue, IReadOnlyPropertyNameValue>();
        readonly IDictionary<IReadOnlyPropertyErrorCauseMessage, IReadOnlyPropertyErrorCauseMessage>  _isArchiveOnlyPropertyErrorCauseMessages 	= new Dictionary<IReadOnlyPropertyErrorCauseMessage, IReadOnlyPropertyErrorCauseMessage>();
	}
}
