/*
 * Builds a shared node in one Create call. It gets a blank node from the injected policy, sets the
 * name and the shared node type, lets an optional attributes builder add attributes, appends nodes
 * from the child builders, and writes the reserved SNID and NodeTime attributes last. All settings
 * are mutable properties that must be set before Create. Because the builder is itself an
 * ICreationPolicy<IACNode>, one builder can be a child of another. The caller receives a shallow
 * copy, taken before the using block disposes the working node.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Names;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ellavan.Common.AuditCore.AuditArchive
{
    /// <summary>
    /// Shared node builder.
    /// </summary>
    public sealed class SharedNodeBuilder : ICreationPolicy<IACNode>
    {
        /// <summary>
        /// Child node builders, run in collection order during Create; callers add to this list
        /// through ChildNodes.
        /// </summary>
        private readonly ICollection<ICreationPolicy<IACNode>> _childNodes;

        private INodeAttributesBuilder _attributesBuilder;

        private bool _validateData;

        private string _nodeName;
        private string _referenceId;
        private DateTime _nodeTime;
        private readonly ICreationPolicy<IACNode> _nodeCreationStrategy;

        public SharedNodeBuilder(ICreationPolicy<IACNode> creationPolicy)
        {
            if (creationPolicy == null)
            {
                throw new ArgumentNullException(u.ct(230207759));
            }
            _nodeCreationStrategy = creationPolicy;
            // Validation starts on; turning it off skips the ReferenceId, node-type and
            // reserved-attribute checks.
            ValidateData = true;
            _childNodes = new List<ICreationPolicy<IACNode>>();
        }

        public ICollection<ICreationPolicy<IACNode>> ChildNodes
        {
            get
            {
                return _childNodes;
            }
        }

        /// <summary>
        /// Optional hook for custom attributes, run before the children are built. With validation
        /// on, it must leave the node type and the reserved names alone.
        /// </summary>
        public INodeAttributesBuilder AttributesBuilder
        {
            get
            {
                return _attributesBuilder;
            }

            set
            {
                _attributesBuilder = value;
            }
        }

        public bool ValidateData
        {
            get
            {
                return _validateData;
            }

            set
            {
                _validateData = value;
            }
        }

        public string NodeName
        {
            get
            {
                return _nodeName;
            }

            set
            {
                _nodeName = value;
            }
        }

        public string ReferenceId
        {
            get
            {
                return _referenceId;
            }

            set
            {
                _referenceId = value;
            }
        }

        public DateTime NodeTime
        {
            get
            {
                return _nodeTime;
            }

            set
            {
                _nodeTime = value;
            }
        }

        private ICreationPolicy<IACNode> NodeCreationStrategy
        {
            get
            {
                return _nodeCreationStrategy;
            }
        }

        public IACNode Create()
        {
            return Create(this) as IACNode;
        }

        /// <summary>
        /// Creates a shared node.
        /// Set attributes of the <see cref="NodeName"/>, <see cref="ReferenceId"/> and optionally <see cref="NodeTime"/>;
        /// set additional attributes in the <see cref="AttributesBuilder"/>.
        /// Add child nodes in the <see cref="ChildNodes"/>.
        /// </summary>
        private IACNode Create(SharedNodeBuilder sharedNodeBuilder)
        {
            // Check arguments
            if (ValidateData && string.IsNullOrEmpty(sharedNodeBuilder.ReferenceId))
            {
                // Thrown for an empty ReferenceId as well as a null one, before any node is
                // created.
                throw new ArgumentNullException(u.ct(230207802));
            }

            // Build the node and then populate its attributes
            using (var sharedNode = NodeCreationStrategy.Create())
            {
                // Set node name
                if (NodeName != null)
                {
                    // A null NodeName keeps whatever name the creation policy gave the node; an
                    // empty string is still assigned.
                    sharedNode.Name = NodeName;
                }

                // Set default node type
                sharedNode.NodeType = SharedNode.NodeType;

                // Build customizable attributes
                if (AttributesBuilder != null)
                {
                    // Runs after the node type is set, so the builder can read or change it; with
                    // validation on, a change fails the check that follows.
                    AttributesBuilder.Build(sharedNode);
                }

                // Check node type
                if (ValidateData && !string.Equals(sharedNode.NodeType, SharedNode.NodeType))
                {
                    // Node of wrong type
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            u.ct(230207784),
                            SharedNode.NodeType,
                            sharedNode.NodeType));
                }

                // Build children
                BuildChildNodes(sharedNode);

                // Populate node attributes
                var attributes = sharedNode.AttributesDict;

                // Both checks run before SNID and NodeTime are written, so an attributes builder
                // cannot supply its own values for them.
                TestReservedAttribute(attributes, SharedNode.SNID);
                TestReservedAttribute(attributes, SharedNode.NodeTime);

                // Add reserved attributes
                sharedNode.SetAttribute(SharedNode.SNID, ReferenceId);
                // ToFileTimeUtc counts 100-nanosecond ticks from the Windows file-time epoch, so
                // one second after the epoch gives 10000000. It throws ArgumentOutOfRangeException
                // for earlier times, including a NodeTime that was never set.
                sharedNode.SetAttribute(SharedNode.NodeTime, NodeTime.ToFileTimeUtc());

                // Return node
                return sharedNode.ShallowCopy();
            }
        }

        /// <summary>
        /// Throws only when validation is on and the dictionary already holds the given reserved
        /// name.
        /// </summary>
        private void TestReservedAttribute(IDictionary<string, IACNodeAttribute> attributes, string reservedName)
        {
            if (ValidateData && attributes.ContainsKey(reservedName))
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        u.ct(230209264),
                        reservedName));
            }
        }

        /// <summary>
        /// Creates each child from its builder and attaches it to the parent. Each child is
        /// disposed when its using block ends, right after AddChild returns.
        /// </summary>
        private void BuildChildNodes(IACNode parent)
        {
            foreach (var childBuilder in ChildNodes)
            {
                using (var child = childBuilder.Create())
                {
                    parent.AddChild(child);
                }
            }
        }
    }
}
