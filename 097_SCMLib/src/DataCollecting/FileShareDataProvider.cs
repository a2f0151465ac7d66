using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using SCMLib.DataCollecting.FileShares;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Collects the permissions of the server's disk shares, read through the LanMan share calls;
    /// each share gives one record keyed by its name with its security descriptor as SDDL.
    /// </summary>
    internal class FileShareDataProvider : ServerInfoProvider
    {
        public const string ProviderClassName = "Win32_LogicalShareSecuritySetting";
        private readonly WMISnapShot.SnapshotOptions _options;

        public FileShareDataProvider(string serverName, ErrorHandler handler, Omits.OmitCollectList omits,
            WMISnapShot.SnapshotOptions options, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(serverName, handler, omits, cancellationToken)
        {
            _options = options;
        }

        public override string[] WMIClassList
        {
            get { return new[] { ProviderClassName }; }
        }

        public override void Init()
        {
        }

        public override string ToString()
        {
            return "File share data provider";
        }

        public override IEnumerable<RecordBuilder> GetData()
        {
            var result = new List<RecordBuilder>();
            if (_cancel != null && _cancel.IsCancellationRequested)
                return result;
            // The local server is read without a name, as the share calls expect.
            string server = _options.IsLocal ? null : _serverName;
            ICollection<ShareInfo2> shares;
            try
            {
                shares = NetApiHelper.EnumerateShare<ShareInfo2>(server);
            }
            catch (Exception ex)
            {
                _errorHandler(Properties.Resources.FileShareDataProvError + ": " + ex.Message, GetVaildErrorCodeFromException(ex),
                    new RecordBuilder(_serverName, NameSpace, ProviderClassName, true), ToString());
                return new[] { new RecordBuilder(_serverName, NameSpace, ProviderClassName, true) };
            }
            foreach (ShareInfo2 share in shares)
            {
                // Only disk shares carry file permissions; printers, devices and IPC are left out.
                if ((share.shi_type & ~ShareType.Special) != ShareType.Disk)
                    continue;
                var record = new RecordBuilder(_serverName, NameSpace, ProviderClassName);
                record.SetKeyProperty("Name", share.shi_netname);
                record.AddProperty("Name", share.shi_netname);
                record.AddProperty("Path", share.shi_path);
                record.IsFailed = IsObjMatchToOmit(share.shi_netname);
                if (!record.IsFailed)
                {
                    try
                    {
                        byte[] sd = NetApiHelper.GetShareInfo(server, share.shi_netname).shi_sd;
                        record.AddProperty(Properties.TechnicalResources.FileSharePermissionsProperty,
                            sd == null ? string.Empty : new RawSecurityDescriptor(sd, 0).GetSddlForm(AccessControlSections.Access));
                    }
                    catch (Exception ex)
                    {
                        record.IsFailed = true;
                        _errorHandler(Properties.Resources.FileShareDataProvError + ": " + ex.Message, GetVaildErrorCodeFromException(ex), record, ToString());
                    }
                }
                result.Add(record);
            }
            return result;
        }
    }
}
