/*
 * One email recipient; each becomes a GUID-named node holding its address and enabled flag.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    internal class RecipientItem
    {
        public bool IsEnable { get; set; }

        public string Address { get; set; }
    }
}
