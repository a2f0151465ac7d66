/*
 * Root data for the change report email, written as a Model element. It holds Metadata, a Changes
 * list whose entries are written as Item, a Summary, two flags and the collection State. The
 * constructor fills Metadata, Summary and Changes, so a new instance has no null sections and
 * callers can add changes directly.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Ellavan.Common.Reports.Email.Models
{
    [XmlRoot(ElementName = "Model")]
    public class ReportModel
    {
        private Metadata _metadata;
        private Collection<ChangeItem> _changes;
        private Summary _summary;
        private bool _containsChangesInAttachment;
        private bool _isFirstCollection;
        private CollectionState _state;

        public ReportModel()
        {
            Metadata = new Metadata();
            Summary = new Summary();
            // The Collection wraps a List, so items can be added, and the Collection and the List
            // share the same storage.
            Changes = new Collection<ChangeItem>(new System.Collections.Generic.List<ChangeItem>());
            // State starts at None until a caller sets it; the two flags below also start false.
            State = CollectionState.None;
            IsFirstCollection = false;
            ContainsChangesInAttachment = false;
        }

        [XmlElement(ElementName = "Metadata")]
        public Metadata Metadata
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Each ChangeItem is written as an Item element inside the Changes element.
        /// </summary>
        [XmlArrayItem(ElementName = "Item")]
        public Collection<ChangeItem> Changes
        {
            get { return _changes; }
            set { _changes = value; }
        }

        [XmlElement(ElementName = "Summary")]
        public Summary Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        public bool ContainsChangesInAttachment
        {
            get { return _containsChangesInAttachment; }
            set { _containsChangesInAttachment = value; }
        }

        public bool IsFirstCollection
        {
            get { return _isFirstCollection; }
            set { _isFirstCollection = value; }
        }

        public CollectionState State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
