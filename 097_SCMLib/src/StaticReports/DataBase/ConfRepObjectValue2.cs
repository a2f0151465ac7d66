/*
 * Pairs a computer configuration object with its property values and up to three security
 * descriptors (DACL, SACL, and DACL with share level). It reports a combined size estimate built
 * from the parts' own Size values. Every part is stored as passed and may be replaced later
 * through its property.
 */
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    internal class ConfRepObjectValue2 : IConfRepObjectValue2
    {
        /// <summary>
        /// The security values may be null, meaning absent. confRepObject is not checked here but
        /// is read by Size, so it must be set before Size is used.
        /// </summary>
        public ConfRepObjectValue2(IConfRepComputerObject confRepObject, ICollection<IConfRepObjectPropertyValue> objectPropertyValues, IConfRepSecurityValue2 daclValue, IConfRepSecurityValue2 saclValue, IConfRepSecurityValue2 daclWithShareLevelValue)
        {
            this.confRepObject = confRepObject;
            this.propertyValues = objectPropertyValues;
            this.daclValue = daclValue;
            this.saclValue = saclValue;
            this.daclWithShareLevelValue = daclWithShareLevelValue;
        }

        public IConfRepComputerObject ConfRepObject
        {
            get
            {
                return this.confRepObject;
            }
            set
            {
                this.confRepObject = value;
            }
        }

        public IConfRepSecurityValue2 DACLValue
        {
            get
            {
                return this.daclValue;
            }
            set
            {
                this.daclValue = value;
            }
        }

        /// <summary>
        /// The collection is stored by reference, so changes the caller makes to it show through
        /// here.
        /// </summary>
        public ICollection<IConfRepObjectPropertyValue> PropertyValues
        {
            get
            {
                return this.propertyValues;
            }
            set
            {
                this.propertyValues = value;
            }
        }

        public IConfRepSecurityValue2 SACLValue
        {
            get
            {
                return this.saclValue;
            }
            set
            {
                this.saclValue = value;
            }
        }

        public IConfRepSecurityValue2 DaclWithShareLevelValue
        {
            get
            {
                return this.daclWithShareLevelValue;
            }
            set
            {
                this.daclWithShareLevelValue = value;
            }
        }

        /// <summary>
        /// Sums the object's size with the size of each security value that is present, and leaves
        /// out the property values. Example: an object of 120 with a DACL of 40 and no SACL or
        /// share-level DACL gives 160.
        /// </summary>
        public int Size
        {
            get
            {
                int size = this.confRepObject.Size;
                if (this.daclValue != null)
                {
                    size += this.daclValue.Size;
                }
                if (this.saclValue != null)
                {
                    size += this.saclValue.Size;
                }
                if (this.daclWithShareLevelValue != null)
                {
                    size += this.daclWithShareLevelValue.Size;
                }
                return size;
            }
        }

        private IConfRepComputerObject confRepObject;

        private IConfRepSecurityValue2 daclValue;

        private IConfRepSecurityValue2 saclValue;

        private IConfRepSecurityValue2 daclWithShareLevelValue;

        private ICollection<IConfRepObjectPropertyValue> propertyValues;
    }
}
