/*
 * Stores one integer limit per Section value and copies values between those fields and a
 * dictionary keyed by Section. GetMap copies all six fields out into a new dictionary. Init copies
 * back only the keys the given map contains and leaves the other fields untouched. Derived types
 * call Init from their constructors with a map filled from a defaults source.
 */
using System.Collections.Generic;
using FSCRLib.Impl;

namespace FSCRLib.ConfServer
{
	internal class SectionLimitsType
	{
        /// <summary>
        /// Each field holds the limit for the Section of the same name and is zero until Init or
        /// another assignment sets it.
        /// </summary>
        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int None;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int Validation;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int AgentMode;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int ShapshotCollection;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int EventCollection;

        [TranslateMember(TranslateMember.CollectionsStoreMode.IntegerId, ReadOnly = true, MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal int DataAnalysis;

        /// <summary>
        /// Returns a fresh dictionary on each call, so changes to it do not flow back into the
        /// fields. All six Section keys are always present.
        /// </summary>
        internal IDictionary<FSCRLib.Impl.Section, int> GetMap()
        {
            return new Dictionary<FSCRLib.Impl.Section, int>
            {
                {
                    FSCRLib.Impl.Section.None,
                    this.None
                },
                {
                    FSCRLib.Impl.Section.Validation,
                    this.Validation
                },
                {
                    FSCRLib.Impl.Section.AgentMode,
                    this.AgentMode
                },
                {
                    FSCRLib.Impl.Section.ShapshotCollection,
                    this.ShapshotCollection
                },
                {
                    FSCRLib.Impl.Section.EventCollection,
                    this.EventCollection
                },
                {
                    FSCRLib.Impl.Section.DataAnalysis,
                    this.DataAnalysis
                }
            };
        }

        /// <summary>
        /// A key missing from sectionMap leaves the matching field as it was, so a partial map
        /// overrides only some limits. For example, a map holding only Validation = 5 sets
        /// Validation to 5 and keeps the other five fields. A null map throws on the first
        /// ContainsKey call.
        /// </summary>
        protected void Init(IDictionary<FSCRLib.Impl.Section, int> sectionMap)
        {
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.None))
            {
                this.None = sectionMap[FSCRLib.Impl.Section.None];
            }
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.Validation))
            {
                this.Validation = sectionMap[FSCRLib.Impl.Section.Validation];
            }
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.AgentMode))
            {
                this.AgentMode = sectionMap[FSCRLib.Impl.Section.AgentMode];
            }
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.ShapshotCollection))
            {
                this.ShapshotCollection = sectionMap[FSCRLib.Impl.Section.ShapshotCollection];
            }
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.EventCollection))
            {
                this.EventCollection = sectionMap[FSCRLib.Impl.Section.EventCollection];
            }
            if (sectionMap.ContainsKey(FSCRLib.Impl.Section.DataAnalysis))
            {
                this.DataAnalysis = sectionMap[FSCRLib.Impl.Section.DataAnalysis];
            }
        }
    }
}
