using Ellavan.AuditCore;

namespace SCMLib.ConfServer.TreeTranslator
{
    /// <summary>
    /// The tree translator over configuration server nodes; with a configuration server, what it
    /// writes is stored there too.
    /// </summary>
    internal class AcTreeTranslator : TreeTranslator<AcTreeNode>
    {
        internal AcTreeTranslator(MemberFiltering translateAll)
            : this(translateAll, null)
        {
        }

        internal AcTreeTranslator(MemberFiltering translateAll, IConfigServer cs)
            : base(new AcTreeNodeWriter(cs), translateAll)
        {
        }
    }
}
