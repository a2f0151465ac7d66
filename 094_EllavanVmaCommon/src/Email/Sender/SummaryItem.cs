/*
 * One change type with its count, written as a node inside the changes summary list.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    internal class SummaryItem
    {
        public uint ChangesCount { get; set; }

        public string ChangeType { get; set; }
    }
}
