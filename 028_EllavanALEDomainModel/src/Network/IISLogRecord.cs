/*
 * Holds what one IIS log entry tells about a client: its address, user, OS version, user agent and
 * platform, plus the user, device id and device type carried in the request query. One constructor
 * takes raw log fields, derives the platform from the OS version text through
 * Computer.GetPlatformName and parses the query. The other takes device values that are already
 * known and fills the query properties directly. Both write the received values to the debug log.
 */
using System;
using System.Net;

using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Logging;

namespace Ellavan.ALE.DomainModel.Network
{
    public class IISLogRecord
    {
        private readonly IPAddress _address;
        private readonly User _user;
        private readonly string _osVersion;
        private readonly string _userAgent;
        private readonly PlatformName _platform;
        private readonly UriQueryProperties _uriQueryProperties;

        public IISLogRecord(string uriQuery, string oSVersion, string userAgent, IPAddress address, User user)
        {
            _osVersion = oSVersion;
            _userAgent = userAgent;
            // The OS version text, not the user agent, decides the platform.
            _platform = Computer.GetPlatformName(oSVersion);
            _address = address;
            _user = user;
            _uriQueryProperties = UriQueryProperties.Parse(uriQuery);
            Logger.Debug(string.Format(@"OSVersion = {0}; UserAgent = {1}; Platform = {2}", oSVersion, userAgent, Platform));
            Logger.Debug(string.Format(@"URI Query {0}", uriQuery));
        }

        public IISLogRecord(PlatformName platform, string deviceId, string deviceType, string oSVersion, IPAddress address, User user)
        {
            _osVersion = oSVersion;
            // No user agent is supplied on this path, and the query User stays at its empty
            // default.
            _userAgent = string.Empty;
            _platform = platform;
            _address = address;
            _user = user;
            var properties = new UriQueryProperties();
            properties.SetDeviceId(deviceId);
            properties.SetDeviceType(deviceType);
            _uriQueryProperties = properties;
            Logger.Debug(string.Format(@"OSVersion = {0}; Platform = {1}", oSVersion, Platform));
            // deviceId and deviceType may arrive as null and are stored as given; only the log
            // text substitutes NULL.
            Logger.Debug(string.Format(@"DeviceId {0} DeviceType {1}", deviceId ?? "NULL", deviceType ?? "NULL"));
        }

        public IPAddress Address => _address;

        public User User => _user;

        public string OSVersion => _osVersion;

        public string UserAgent => _userAgent;

        public PlatformName Platform => _platform;

        public UriQueryProperties UriQuery => _uriQueryProperties;

        /// <summary>
        /// All three values start empty. The setters are internal, so code outside this assembly
        /// can only read them.
        /// </summary>
        public class UriQueryProperties
        {
            private string _user;
            private string _deviceId;
            private string _deviceType;

            internal UriQueryProperties()
            {
                SetUser(string.Empty);
                SetDeviceId(string.Empty);
                SetDeviceType(string.Empty);
            }

            public string User => _user;

            internal void SetUser(string value)
            {
                _user = value;
            }

            public string DeviceId => _deviceId;

            internal void SetDeviceId(string value)
            {
                _deviceId = value;
            }

            public string DeviceType => _deviceType;

            internal void SetDeviceType(string value)
            {
                _deviceType = value;
            }

            internal static UriQueryProperties Parse(string queryString)
            {
                UriQueryProperties properties = new UriQueryProperties();

                if (!string.IsNullOrEmpty(queryString))
                {
                    // Empty segments are skipped, so "&&user=a" still yields one pair.
                    foreach (var queryPair in queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var keyValuePair = queryPair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        // Pairs without exactly two parts are ignored: "user=" splits to one part
                        // and "a=b=c" to three.
                        if (keyValuePair.Length == 2)
                        {
                            // Keys are lowercased, so DeviceId or DEVICEID both match. Values are
                            // kept as written with no URL decoding, unknown keys are dropped, and
                            // a repeated key keeps its last value.
                            var key = keyValuePair[0].ToLower();
                            var value = keyValuePair[1];
                            switch (key)
                            {
                                case "user":
                                    properties.SetUser(value);
                                    break;
                                case "deviceid":
                                    properties.SetDeviceId(value);
                                    break;
                                case "devicetype":
                                    properties.SetDeviceType(value);
                                    break;
                            }
                        }
                    }
                }

                // For example, "User=bob&DeviceId=X1&foo=1" gives User "bob", DeviceId "X1" and an
                // empty DeviceType.
                return properties;
            }
        }
    }
}
