/*
 * Describes one change for the report: what changed, its path, who, where, which workstations,
 * when, and optional per-property details. XmlSerializer never sees Time; it writes TimeString
 * instead, formatted in local time with a culture chosen at construction. Details maps each
 * DetailItem subtype to its own element name.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using Ellavan.Common.Reports.Email.Models.Details;

namespace Ellavan.Common.Reports.Email.Models
{
    public class ChangeItem 
    {
        private string _changeType;
        private string _objectType;
        private string _objectPath;
        private string _who;
        private string _where;
        private Collection<Workstation> _workstations;
        private DateTime _time;
        private Collection<DetailItem> _details;

        /// <summary>
        /// The culture is captured once in the constructor, so a later change of CurrentCulture
        /// does not alter how this item formats Time.
        /// </summary>
        private readonly CultureInfo _culture;
        private readonly string _format;

        public ChangeItem()
        {
            _culture = CultureInfo.CurrentCulture;
            _format = GetFormat(_culture);
        }

        public string ChangeType
        {
            get { return _changeType; }
            set { _changeType = value; }
        }

        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public string ObjectPath
        {
            get { return _objectPath; }
            set { _objectPath = value; }
        }

        public string Who
        {
            get { return _who; }
            set { _who = value; }
        }

        public string Where
        {
            get { return _where; }
            set { _where = value; }
        }

        [XmlArrayItem(ElementName = "Item")]
        public Collection<Workstation> Workstations
        {
            get { return _workstations; }
            set { _workstations = value; }
        }

        /// <summary>
        /// Kept out of the XML because TimeString carries this value.
        /// </summary>
        [XmlIgnore]
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        [XmlElement(ElementName = "Time")]
        public string TimeString
        {
            // ToLocalTime treats an Unspecified Kind as UTC and leaves a Local value unchanged.
            get { return Time.ToLocalTime().ToString(_format, _culture); }
            // XmlSerializer writes only public properties that have a setter; incoming text is
            // dropped, so deserializing leaves Time at its default.
            set { }
        }

        /// <summary>
        /// Joins the short date and long time patterns with a space, so en-US gives "M/d/yyyy
        /// h:mm:ss tt".
        /// </summary>
        private static string GetFormat(CultureInfo culture)
        {
            var format = new StringBuilder();
            format.Append(culture.DateTimeFormat.ShortDatePattern)
                  .Append(' ')
                  .Append(culture.DateTimeFormat.LongTimePattern);

            return format.ToString();
        }

        /// <summary>
        /// The serializer picks each element name from the item's runtime type, so one list can
        /// hold mixed detail kinds.
        /// </summary>
        [XmlArrayItem(
            elementName: "AttemptPropertyChange", 
            Type = typeof(AttemptPropertyChange)
            )]
        [XmlArrayItem(
            elementName: "DynamicPropertyChange",
            Type = typeof(DynamicPropertyChange)
            )]
        [XmlArrayItem(
            elementName: "PropertyRevertedChange",
            Type = typeof(PropertyRevertedChange)
            )]
        [XmlArrayItem(
            elementName: "PropertyChange",
            Type = typeof(PropertyChange)
            )]
        [XmlArrayItem(
            elementName: "PropertyValue",
            Type = typeof(PropertyValue)
            )]
        [XmlArrayItem(
            elementName: "PropertyMultipleChange",
            Type = typeof(PropertyMultipleChange)
            )]
        [XmlArrayItem(
            elementName: "PropertyNameChange",
            Type = typeof(PropertyNameChange)
            )]
        public Collection<DetailItem> Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>
        /// XmlSerializer finds this method by naming convention. Returning false for null omits
        /// Details, but an empty collection still writes an empty element.
        /// </summary>
        public bool ShouldSerializeDetails()
        {
            return Details != null;
        }
    }
}
