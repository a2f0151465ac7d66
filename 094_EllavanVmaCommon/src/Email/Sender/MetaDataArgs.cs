/*
 * Holds values written as attributes of the meta data node. CollectorSiteCode goes to the
 * collector code attribute.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    internal class MetaDataArgs
    {
        public bool DisplayWorkstation { get; set; }

        public string ComputerName { get; set; }

        public string CollectorName { get; set; }

        public string CollectorSiteCode { get; set; }
    }
}
