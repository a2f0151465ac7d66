/*
 * Supplies audit change nodes as a sequence; callers dispose the provider after reading.
 */
using System;
using System.Collections.Generic;
using PrivaLio.DataBase.CRVM;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.AuditCore;

namespace Ellavan.Vma.ChangeProcessing
{
    public interface IAcNodeChangesProvider : IDisposable
    {
        IEnumerable<IACNode> GetChanges();
    }
}
