using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    //Представляет узел конфигурационного хранилища, в котором содержится конфигурация некоторого компонента
    //семейства SPA.
    public interface ICollectorNode : Spa.Common.Core.Configurations.Nodes.ICollectorNode
    {
        //Возвращает узел, который содержит список полномочий.
        Ellavan.AuditCore.IACNode GetMembershipNode();
        
    }
}
