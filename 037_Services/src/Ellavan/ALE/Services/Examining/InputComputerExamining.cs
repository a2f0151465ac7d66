/*
 * Plain, settable input for examining one computer: domain and account names, the computer's role,
 * a day range, a fast flag and server event-log items.
 */
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.Services.Examining
{
    public class InputComputerExamining
    {
        /// <summary>
        /// As a ushort, the range can hold values from 0 to 65535, and nothing here rejects zero.
        /// </summary>
        public ushort ExaminingDaysRange { get; set; }

        public bool FastExamine { get; set; }

        public string DomainName { get; set; }

        public string NetbiosDomainName { get; set; }

        public string SamAccountName { get; set; }

        public string UpnUserName { get; set; }

        public ComputerRole Role { get; set; }

        public EventLogItem[] ServerEvents { get; set; }
    }
}
