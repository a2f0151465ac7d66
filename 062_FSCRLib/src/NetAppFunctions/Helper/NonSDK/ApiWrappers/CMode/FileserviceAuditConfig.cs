/*
 * Holds one vserver's file-service audit settings as read back from the storage system. Nullable
 * fields let "not reported" differ from false or zero.
 */
using System;
using Ellavan.Common.Compression;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    public class FileserviceAuditConfig
    {
        /// <summary>
        /// Each value is its own bit, so categories combine with |; FileOps | CifsLogonLogoff is
        /// 0x03.
        /// </summary>
        [Flags]
        public enum EventCategory
        {
            None = 0x00,
            FileOps = 0x01,
            CifsLogonLogoff = 0x02,
            CapStaging = 0x04
        }

        /// <summary>
        /// Starts at None rather than null so the result parser can OR each reported category into
        /// it.
        /// </summary>
        private EventCategory? _auditEvents = EventCategory.None;

        private bool? _auditGuarantee;

        private string _destination;

        /// <summary>
        /// Not nullable; when the reply gives no recognised format it keeps the zero value of
        /// AuditLogFormat.
        /// </summary>
        private AuditLogFormat _format;

        private bool? _isEnabled;

        private int? _rotateLimit;
        private int? _rotateMethod;
        private int? _rotateSchedule;

        /// <summary>
        /// Only set when the reply has a rotate-size element.
        /// </summary>
        private long? _rotateSize;

        private string _rotationScheduleDescription;

        private string _vserver;

        public FileserviceAuditConfig()
        {
        }

        public bool? AuditGuarantee
        {
            get { return _auditGuarantee; }
            set { _auditGuarantee = value; }
        }

        public string Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        public AuditLogFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public EventCategory? AuditEvents
        {
            get { return _auditEvents; }
            set { _auditEvents = value; }
        }

        public bool? IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public int? RotateLimit
        {
            get { return _rotateLimit; }
            set { _rotateLimit = value; }
        }

        public long? RotateSize
        {
            get { return _rotateSize; }
            set { _rotateSize = value; }
        }

        public string RotationScheduleDescription
        {
            get { return _rotationScheduleDescription; }
            set { _rotationScheduleDescription = value; }
        }

        public string Vserver
        {
            get { return _vserver; }
            set { _vserver = value; }
        }
    }
}
