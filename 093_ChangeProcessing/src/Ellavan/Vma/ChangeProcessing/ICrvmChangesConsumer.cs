/*
 * Receives CRVM change sets; the factory returns a ChangesConsumer behind this interface.
 */
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.ChangeProcessing
{
    public interface ICrvmChangesConsumer
    {
        void AddChanges(CRVMChanges changes);
    }
}
