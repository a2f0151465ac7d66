/*
 * Lets internal code fetch an ACNodeHandle from an object that implements it.
 */
namespace Ellavan.AuditCore.Internal
{
    public interface IACNodeInternal
    {
        ACNodeHandle GetHandle();
    }
}
