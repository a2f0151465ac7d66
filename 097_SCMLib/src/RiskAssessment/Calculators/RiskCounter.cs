/*
 * Holds one risk's tallies across snapshots: TotalValue counts snapshots, MaxValue counts
 * snapshots where the risk could apply, and Value counts snapshots where it was found.
 * CountTotalValue opens a snapshot by clearing the two per-snapshot flags. Those flags let
 * CountMaxValueOnce and CountValueOnce each add at most one until the next CountTotalValue or
 * Clear.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SCMLib.RiskAssessment.Calculators
{
    /// <summary>
    /// Class defines risk assessment values.
    /// </summary>
    [DebuggerDisplay("{Name} : {Value}/{MaxValue}/{TotalValue} - {IsValueCounted}/{IsMaxValueCounted}")]
    public class RiskCounter 
    {
        private string name;
        private int value;
        private int maxValue;
        private int totalValue;
        /// <summary>
        /// Clear resets this to DateTime.MinValue.
        /// </summary>
        private DateTime collectionTime;
        private bool isValueCounted;
        private bool isMaxValueCounted;

        /// <param name="name"></param>
        public RiskCounter(string name)
        {
            this.Name = name;
            Clear();
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public int Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }


        public int MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                this.maxValue = value;
            }
        }

        public int TotalValue
        {
            get
            {
                return this.totalValue;
            }
            set
            {
                this.totalValue = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps this property and the two flags out of XmlSerializer output, so only
        /// Name and the three counts are written.
        /// </summary>
        [XmlIgnore]
        public DateTime CollectionTime
        {
            get
            {
                return this.collectionTime;
            }
            set
            {
                this.collectionTime = value;
            }
        }

        [XmlIgnore]
        public bool IsValueCounted
        {
            get
            {
                return this.isValueCounted;
            }
            set
            {
                this.isValueCounted = value;
            }
        }

        /// <summary>
        /// Adds one at most once per snapshot; further calls before the next CountTotalValue do
        /// nothing.
        /// </summary>
        public void CountValueOnce()
        {
            if (IsValueCounted == false)
            {
                Value++;
                IsValueCounted = true;
            }
        }

        [XmlIgnore]
        public bool IsMaxValueCounted
        {
            get
            {
                return this.isMaxValueCounted;
            }
            set
            {
                this.isMaxValueCounted = value;
            }
        }


        public void CountMaxValueOnce()
        {
            if (IsMaxValueCounted == false)
            {
                MaxValue++;
                IsMaxValueCounted = true;
            }
        }

        /// <summary>
        /// Call this before counting each snapshot. It leaves Value and MaxValue alone, so three
        /// snapshots with the risk applicable in two and found in one end at Value 1, MaxValue 2
        /// and TotalValue 3.
        /// </summary>
        public void CountTotalValue()
        {
            TotalValue++;
            IsMaxValueCounted = false;
            IsValueCounted = false;
        }



        /// <returns></returns>
        public RiskCounter Clone()
        {
            // MemberwiseClone copies every field, including CollectionTime and both flags.
            RiskCounter res = (RiskCounter)this.MemberwiseClone();
            return res;
        }

        /// <param name="other"></param>
        /// <returns></returns>
        public bool TheSame(Object other)
        {
            RiskCounter otherRiskCounter = other as RiskCounter;
            if (otherRiskCounter == null)
                return false;

            // CollectionTime and the two flags are not compared.
            return
                (Name.Equals(otherRiskCounter.Name)
                 && Value == otherRiskCounter.Value
                 && MaxValue == otherRiskCounter.MaxValue
                 && TotalValue == otherRiskCounter.TotalValue);
        }

        /// <summary>
        /// The constructor also calls this, so a new counter starts at zero with both flags false.
        /// </summary>
        public void Clear()
        {
            this.Value = 0;
            this.IsValueCounted = false;
            this.MaxValue = 0;
            this.IsMaxValueCounted = false;
            this.TotalValue = 0;
            this.CollectionTime = DateTime.MinValue;
        }
    }
}
