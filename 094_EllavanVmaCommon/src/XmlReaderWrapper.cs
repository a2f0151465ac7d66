/*
 * Forwards every member it overrides straight to a wrapped XmlReader. Subclasses can then override
 * only what they need, as XmlReaderFilteringResultElement does with MoveToContent. Members not
 * overridden here keep XmlReader's own implementation, running on the wrapper instance. The
 * wrapper has no position of its own: every navigation call moves target, so the wrapper and
 * target always sit on the same node.
 */
using System;
using System.Xml;

namespace Ellavan.Vma.Common
{
    public class XmlReaderWrapper : XmlReader
    {
        /// <summary>
        /// Protected so subclasses can inspect the current node and attributes of the underlying
        /// reader directly.
        /// </summary>
        protected readonly XmlReader target;

        public XmlReaderWrapper(XmlReader target)
        {
            // Rejected up front, since every member dereferences target.
            if (target == null) throw new ArgumentNullException("target");
            this.target = target;
        }

        /// <summary>
        /// These properties report the underlying reader's current node unchanged.
        /// </summary>
        public override int AttributeCount
        {
            get
            {
                return target.AttributeCount;
            }
        }

        public override string BaseURI
        {
            get
            {
                return target.BaseURI;
            }
        }

        public override int Depth
        {
            get
            {
                return target.Depth;
            }
        }

        public override bool EOF
        {
            get
            {
                return target.EOF;
            }
        }

        public override bool HasValue
        {
            get
            {
                return target.HasValue;
            }
        }

        public override bool IsEmptyElement
        {
            get
            {
                return target.IsEmptyElement;
            }
        }

        public override string LocalName
        {
            get
            {
                return target.LocalName;
            }
        }

        public override string NamespaceURI
        {
            get
            {
                return target.NamespaceURI;
            }
        }

        public override XmlNameTable NameTable
        {
            get
            {
                return target.NameTable;
            }
        }

        public override XmlNodeType NodeType
        {
            get
            {
                return target.NodeType;
            }
        }

        public override string Prefix
        {
            get
            {
                return target.Prefix;
            }
        }

        public override ReadState ReadState
        {
            get
            {
                return target.ReadState;
            }
        }

        public override string Value
        {
            get
            {
                return target.Value;
            }
        }

        /// <summary>
        /// Closes the underlying reader as well.
        /// </summary>
        public override void Close()
        {
            target.Close();
        }

        /// <summary>
        /// Attribute lookups read from target's current node.
        /// </summary>
        public override string GetAttribute(int i)
        {
            return target.GetAttribute(i);
        }

        public override string GetAttribute(string name)
        {
            return target.GetAttribute(name);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return target.GetAttribute(name, namespaceURI);
        }

        public override string LookupNamespace(string prefix)
        {
            return target.LookupNamespace(prefix);
        }

        /// <summary>
        /// Attribute navigation moves target's position, which the wrapper shares.
        /// </summary>
        public override bool MoveToAttribute(string name)
        {
            return target.MoveToAttribute(name);
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            return target.MoveToAttribute(name, ns);
        }

        public override bool MoveToElement()
        {
            return target.MoveToElement();
        }

        public override bool MoveToFirstAttribute()
        {
            return target.MoveToFirstAttribute();
        }

        public override bool MoveToNextAttribute()
        {
            return target.MoveToNextAttribute();
        }

        /// <summary>
        /// Advances target directly, so a subclass that only overrides MoveToContent does not
        /// filter nodes reached by Read.
        /// </summary>
        public override bool Read()
        {
            return target.Read();
        }

        public override bool ReadAttributeValue()
        {
            return target.ReadAttributeValue();
        }

        public override void ResolveEntity()
        {
            target.ResolveEntity();
        }

        /// <summary>
        /// Subclasses override this point; this version only moves target to its next content node.
        /// </summary>
        public override XmlNodeType MoveToContent()
        {
            return target.MoveToContent();
        }

        public override bool IsStartElement(string localname, string ns)
        {
            return target.IsStartElement(localname, ns);
        }

        /// <summary>
        /// Skips on target directly, without calling this wrapper's MoveToContent afterward.
        /// </summary>
        public override void Skip()
        {
            target.Skip();
        }

        /// <summary>
        /// Also goes straight to target, so an overridden MoveToContent is not consulted here.
        /// </summary>
        public override void ReadStartElement()
        {
            target.ReadStartElement();
        }
    }
}
