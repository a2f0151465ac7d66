/*
 * Keeps AuditTarget flags in two sets, current and previous, each grown by bitwise OR and never
 * cleared; HasTarget and HadTarget return true if any bit of the given mask is set.
 */
namespace Ellavan.Vma.Common.Configurations
{
    public class AuditTargetsHolder
    {
        private AuditTarget currentTargets;
        private AuditTarget prevTargets;

        public bool HasTarget(AuditTarget target)
        {
            return (currentTargets & target) != 0;
        }

        public bool HadTarget(AuditTarget target)
        {
            return (prevTargets & target) != 0;
        }

        public void SetTarget(AuditTarget target)
        {
            currentTargets |= target;
        }

        public void RestoreTarget(AuditTarget target)
        {
            prevTargets |= target;
        }
    }
}
