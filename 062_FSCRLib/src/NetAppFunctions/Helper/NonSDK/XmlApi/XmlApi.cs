/*
 * Holds the results of option commands. OptionResult adds a cluster constraint to the general
 * NaResult, and the get and set results derive from it. Each of them copies that constraint from
 * an existing OptionResult and carries the returned value or message in a plain string property.
 */
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using System.Linq;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.SevenMode;
using System.IO.Compression;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using FSCRLib.ShareAnalysis;
using FSCRLib.EventLogManagement;
using System.Xml.Serialization;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi
{
    /// <summary>
    /// Result from option-get command.
    /// </summary>
    public class OptionGetResult : OptionResult
    {
        /// <summary>
        /// Copies only the cluster constraint from the given result, so no other NaResult state is
        /// carried over. A null argument leaves the constraint at None, and Value stays null until
        /// it is set.
        /// </summary>
        public OptionGetResult(OptionResult or)
            : base()
        {
            if (or != null)
            {
                this.ClusterConstraint = or.ClusterConstraint;
            }
        }

        private string resultValue;

        /// <summary>
        /// API result.
        /// </summary>
        public string Value
        {
            get
            {
                return resultValue;
            }
            set
            {
                resultValue = value;
            }
        }
    }

    /// <summary>
    /// Result for Option API commands.
    /// </summary>
    public class OptionResult : NaResult
    {
        /// <summary>
        /// Starts as None, so a result whose constraint is never assigned reports no constraint.
        /// </summary>
        private ClusterConstraint clusterConstraint = ClusterConstraint.None;

        /// <summary>
        /// API result.
        /// </summary>
        public ClusterConstraint ClusterConstraint
        {
            get
            {
                return clusterConstraint;
            }
            set
            {
                clusterConstraint = value;
            }
        }
    }

    public class OptionSetResult : OptionResult
    {
        /// <summary>
        /// Follows the same rule as the get result: only the constraint is taken over, and null
        /// leaves it at None.
        /// </summary>
        public OptionSetResult(OptionResult or)
            : base()
        {
            if (or != null)
            {
                this.ClusterConstraint = or.ClusterConstraint;
            }
        }

        private string resultMessage;

        /// <summary>
        /// API result.
        /// </summary>
        public string Message
        {
            get
            {
                return resultMessage;
            }
            set
            {
                resultMessage = value;
            }
        }   
    }
}
