using System;

namespace FSCRLib.FSAgent.Driver
{
    /// <summary>
    /// Describes how an event's access mask is compared with a configured set of rights.
    /// </summary>
    [Serializable]
    public enum AccessMaskConditionWrapper
    {
        /// <summary>
        /// Access mask should match the set exactly.
        /// Operator '='
        /// </summary>
        Equal,

        /// <summary>
        /// Access mask should not always match the set.
        /// Operator '!='
        /// </summary>
        NotEqual,

        /// <summary>
        /// At least one of set rights should match.
        /// Operator '&'
        /// </summary>
        Contains,

        /// <summary>
        /// None of set rights should match.
        /// Operator '~&'
        /// </summary>
        NotContains
    }
}
