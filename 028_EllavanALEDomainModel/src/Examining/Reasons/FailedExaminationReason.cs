using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining.Reasons
{
    /// <summary>
    /// Причина блокировки, являющаяся признаком неудачного обследования рабочей станции.
    /// </summary>
    public class FailedExaminationReason : LockoutReasonBase 
    {
        private readonly IReadOnlyCollection<AccountEvent> _serverEvents;
        private readonly string _description;

        /// <summary>
        /// The error text is used as the reason's description exactly as it is given.
        /// </summary>
        public FailedExaminationReason(string error, Computer workstation, IEnumerable<AccountEvent> serverEvents) : base(workstation)
        {
            _description = error;
            // The events are copied into a list, so later changes to the source sequence do not
            // change this reason.
            _serverEvents = serverEvents.ToList();
        }

        /// <summary>
        /// Коллекция событий, связанных с этим кодом причины блокировки и полученных со всех КД домена.
        /// </summary>
        public IReadOnlyCollection<AccountEvent> ServerEvents => _serverEvents;

        public override string Description => _description;
    }
}
