using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    //В конфигурационном хранилище любое управляемое объекта имеет список полномочий.
    //Соответствующие полномочия позволяют его расширить. Как правило, такой список полномочий состоит из двух полномочий.
    //СПА - полномочие, которое указывает на то, что у данного управляемого объекта существует SPA-конфигурация.
    //Присутствие узла СПА - полномочия интерпретируется как готовность компонентов СПА использовать хранилище
    //для своей работы.
    //Ответсвенность компонентов - создавать такой узел.
    //Дочерние полномочия - перечень компонентов мониторинга, которые готовы использовать хранилище для своей работы.
    //Узел создается коллектором SPA и указывает на группу его настроек.
    public interface IManagedObjectNode : Spa.Common.Core.Configurations.Nodes.IManagedObjectNode
    {
        //Узел может отсутствовать. См. описание.
        Ellavan.AuditCore.IACNode GetMembershipNode();
        //Если нет узла СПА, то операция генерит исключение
        Ellavan.AuditCore.IACNode GetSpaCollectorNode();
        //В случае, если узел СПА отсутствует, операция возвращает null
        Ellavan.AuditCore.IACNode TryGetSpaCollectorNode();
    }
}
