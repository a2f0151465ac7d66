/*
 * Reads a cluster's configuration with one request over an IsiConnection and maps the response
 * onto an IsiClusterConfig. ReadConfig sends the request, and the nested message class turns the
 * response into the config object. The status check runs before any field is read, so error
 * responses raise IsiResultException unwrapped. Any failure while mapping fields is wrapped in a
 * ResultElementParseException that carries the response element.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Globalization;

    internal class IsiClusterConfigReader : BaseWrapper
    {
        public IsiClusterConfig ReadConfig()
        {
            // The API version is formatted into the path with the invariant culture, so the path
            // does not depend on the current culture; no query and no body are sent.
            ConfigGetResultMessage result =
                new ConfigGetResultMessage(
                    Connection.WriteRequest(string.Format(CultureInfo.InvariantCulture, v.mv(0x36615878), ApiVersion), null, null)
                );
            return result.Config;
        }

        internal class ConfigGetResultMessage : IsiResultMessage
        {
            public IsiClusterConfig Config
            {
                get
                {
                    // This runs outside the try, so an error response surfaces as
                    // IsiResultException rather than being wrapped as a parse failure.
                    Result.CheckStatus();

                    try
                    {
                        IsiClusterConfig config =
                            new IsiClusterConfig();

                        // Every field is optional, and a missing element leaves the matching
                        // property at its default.
                        if (ResultElement[v.mv(0x366159FD)] != null)
                            config.Description = ResultElement[v.mv(0x366159FD)].InnerText;
                        if (ResultElement[v.mv(0x36618FE1)] != null)
                            config.Name = ResultElement[v.mv(0x36618FE1)].InnerText;

                        if (ResultElement[v.mv(0x366159EF)] != null)
                        {
                            // The version object is created only when its element exists, so
                            // Version stays null for responses that lack it.
                            config.Version = new IsiClusterConfig.OneFsVersion();

                            var vx =
                                ResultElement[v.mv(0x366159EF)];

                            if (vx[v.mv(0x3661599B)] != null)
                                config.Version.Build = vx[v.mv(0x3661599B)].InnerText;
                            if (vx[v.mv(0x3661598F)] != null)
                                config.Version.Release = vx[v.mv(0x3661598F)].InnerText;
                            if (vx[v.mv(0x366159BD)] != null)
                                config.Version.Revision = vx[v.mv(0x366159BD)].InnerText;
                            if (vx[v.mv(0x366159A2)] != null)
                                config.Version.Type = vx[v.mv(0x366159A2)].InnerText;
                            if (vx[v.mv(0x36615857)] != null)
                                config.Version.Version = vx[v.mv(0x36615857)].InnerText;
                        }

                        if (ResultElement[v.mv(0x36615845)] != null)
                            config.Guid = ResultElement[v.mv(0x36615845)].InnerText;

                        // Non-numeric text makes int.Parse throw FormatException, which the catch
                        // below wraps.
                        if (ResultElement[v.mv(0x3661584E)] != null)
                            config.LocalDevId = int.Parse(ResultElement[v.mv(0x3661584E)].InnerText);

                        return config;
                    }

                    catch (Exception ex)
                    {
                        throw new ResultElementParseException(ResultElement, ex);
                    }
                }
            }
        }
    }
}
