/*
 * Holds one device rule entry: an enabled flag, a device class, any of the device, product or
 * vendor IDs, and a comment. The constructors differ only in which fields they fill, and unset
 * fields stay empty strings.
 */
using System;

namespace PrivaLio.AgentState
{
    public class BWDevice
    {
        /// <summary>
        /// New entries are enabled unless the bool constructor sets otherwise.
        /// </summary>
        public bool Enable = true;
        public string DevClass = string.Empty;
        public string DeviceID = string.Empty;
        public string ProductID = string.Empty;
        public string VendorID = string.Empty;
        public string Comment = string.Empty;

        public BWDevice()
        {
        }

        public BWDevice(bool enable)
        {
            this.Enable = enable;
        }

        public BWDevice(string DevClass, BWDevParam devParam, string devParamValue, string Comment)
        {
            this.Enable = true;
            this.DevClass = DevClass;
            // Only the field named by devParam gets the value; if devParam is none of the three,
            // no ID is set and only the class and comment are filled.
            if (devParam == BWDevParam.DeviceID)
                this.DeviceID = devParamValue;
            else if (devParam == BWDevParam.ProductID)
                this.ProductID = devParamValue;
            else if (devParam == BWDevParam.VendorID)
                this.VendorID = devParamValue;
            this.Comment = Comment;
        }

        public BWDevice(
          string DevClass,
          string DeviceID,
          string ProductID,
          string VendorID,
          string Comment)
        {
            this.Enable = true;
            this.DevClass = DevClass;
            this.DeviceID = DeviceID;
            this.ProductID = ProductID;
            this.VendorID = VendorID;
            this.Comment = Comment;
        }

        /// <summary>
        /// Unlike the other constructors, the two marked obsolete do not set DevClass, which stays
        /// empty.
        /// </summary>
        [Obsolete("Only 3.5, 3.6 versions")]
        public BWDevice(BWDevParam devParam, string devParamValue, string Comment)
        {
            this.Enable = true;
            if (devParam == BWDevParam.DeviceID)
                this.DeviceID = devParamValue;
            else if (devParam == BWDevParam.ProductID)
                this.ProductID = devParamValue;
            else if (devParam == BWDevParam.VendorID)
                this.VendorID = devParamValue;
            this.Comment = Comment;
        }

        [Obsolete("Only 3.5, 3.6 versions")]
        public BWDevice(string DeviceID, string ProductID, string VendorID, string Comment)
        {
            this.Enable = true;
            this.DeviceID = DeviceID;
            this.ProductID = ProductID;
            this.VendorID = VendorID;
            this.Comment = Comment;
        }
    }
}
