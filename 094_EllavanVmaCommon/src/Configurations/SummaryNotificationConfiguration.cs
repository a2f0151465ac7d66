/*
 * Summary e-mail settings: attachment compression, placement of changes, and recipients each
 * mapped to a flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.Vma.Common.Configurations
{
    public class SummaryNotificationConfiguration
    {
        public bool CompressAttachment { get; set; }

        public bool SendChangesInAttachment { get; set; }

        public Dictionary<string, bool> EmailRecipients { get; set; }
    }
}
