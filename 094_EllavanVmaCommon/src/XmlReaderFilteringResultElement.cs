/*
 * Filters an XmlReader by skipping elements that carry a resultKey attribute, based on a list of
 * keys. When isAllowedTypes is true, allCollectResult elements whose key is not listed are
 * skipped. When it is false, any element whose key is listed is skipped and traced. Filtering
 * happens only in MoveToContent.
 */
using System;
using System.Linq;
using System.Xml;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.Common
{
    public class XmlReaderFilteringResultElement : XmlReaderWrapper
    {
        private bool _isAllowedTypes;
        private readonly string[] _types;

        public XmlReaderFilteringResultElement(XmlReader target, string[] types, bool isAllowedTypes)
            : base(target)
        {
            if (types == null) throw new ArgumentNullException("types");
            _isAllowedTypes = isAllowedTypes;
            _types = types;
        }

        public override XmlNodeType MoveToContent()
        {
            var result = target.MoveToContent();
            if ((_isAllowedTypes && IsResultElement() && !IsTypeFiltered()) || 
                (!_isAllowedTypes && IsCorrectResultElement() && IsTypeFiltered()))
            {
                if (!_isAllowedTypes)
                {
                    TraceHelper.TraceVerbose("VMAGCXMLREADER: Member element found. Skipping data collection for this member: " + target.GetAttribute("resultKey") + ".");
                }
                // Skip passes over the whole element, and the recursive call then checks the next
                // node. For example, with keys {a} and false, two sibling elements keyed a are
                // both skipped before b is returned.
                target.Skip();
                return MoveToContent();
            }
            return result;
        }

        private bool IsResultElement()
        {
            return IsCorrectResultElement() && target.Name == "allCollectResult";
        }

        private bool IsCorrectResultElement()
        {
            return target.NodeType == XmlNodeType.Element && target.GetAttribute("resultKey") != null;
        }

        private bool IsTypeFiltered()
        {
            var key = target.GetAttribute("resultKey");
            return _types.Contains(key);
        }
    }
}
