/*
 * Holds descriptive data for a phone on top of the host name and addresses kept by
 * CommonConfiguration, and picks a display text from it. The device id is fixed at construction.
 * The six other string properties start empty and callers can set them later. ToString combines
 * OSVersion from the base with either IMEI or the addresses.
 */
using System.Collections.Generic;
using System.Net;

using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Services.Network.Configurations
{
    public class PhoneConfiguration : CommonConfiguration, IConfiguration
    {
        /// <summary>
        /// Readonly and exposed without a setter, so the device id given to the constructor cannot
        /// change afterwards.
        /// </summary>
        private readonly string _deviceId;
        private string _imei;
        private string _phoneNumber;
        private string _friendlyName;
        private string _mobileOperator;
        private string _deviceModel;
        private string _deviceType;

        public PhoneConfiguration(string hostName, IEnumerable<IPAddress> addresses, string deviceId) : base(hostName, addresses)
        {
            _deviceId = deviceId;
            // Every settable property starts as an empty string rather than null, so readers get a
            // string until a caller assigns null.
            IMEI = string.Empty;
            PhoneNumber = string.Empty;
            FriendlyName = string.Empty;
            MobileOperator = string.Empty;
            DeviceModel = string.Empty;
            DeviceType = string.Empty;
        }

        public string DeviceId
        {
            get { return _deviceId; }
        }

        public string IMEI
        {
            get { return _imei; }
            set { _imei = value; }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        public string MobileOperator
        {
            get { return _mobileOperator; }
            set { _mobileOperator = value; }
        }

        public string DeviceModel
        {
            get { return _deviceModel; }
            set { _deviceModel = value; }
        }

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Picks one of three texts. With OSVersion and IMEI both set, it formats resource string
        /// 29 with both. With OSVersion set but IMEI null or empty, it formats resource string 30
        /// with OSVersion and the addresses in ToAleFormat form. Without OSVersion it returns the
        /// base text, whatever IMEI holds.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(OSVersion))
            {
                if (!string.IsNullOrEmpty(IMEI))
                {
                    return ErrorMessages.GetResourceString29().AsFormat(OSVersion, IMEI);
                }

                return ErrorMessages.GetResourceString30().AsFormat(OSVersion, Addresses.ToAleFormat());               
            }
            return base.ToString();
            
        }
    }
}
