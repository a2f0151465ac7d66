using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using PrivaLio.DataBase.CRVM;
using Ellavan.Vma.Common.Plugin;

namespace Ellavan.Vma.ChangeProcessing
{
    /// <summary>
    /// Receives change sets produced by a monitoring session.
    /// </summary>
    public interface ICrvmChangesConsumer
    {
        void AddChanges(CRVMChanges changes);
    }
}
