using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Событие, описывающее блокировку аккаунта пользователя.
    /// </summary>
    /// <seealso cref="AccountEvent"/>
    public sealed class LockoutEvent : AccountEvent
    {
        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public const int EventId = 4740;

        /// <summary>
        /// The SID is stored exactly as given, with no check on its format.
        /// </summary>
        private readonly string _userSid;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public LockoutEvent(Computer sourceComputer, string userSid, EventLogItem eventItem) : base(sourceComputer, eventItem)
        {
            // Only events with ID 4740 are accepted.
            if (Id != EventId)
            {
                throw new System.ArgumentException("Wrong event ID.");
            }

            _userSid = userSid;
        }

        /// <summary>
        /// SID пользователя.
        /// </summary>
        public string UserSid => _userSid;

        /// <summary>
        /// Возвращает текстовое описание события.
        /// </summary>
        public override string Description => EventMessages.GetLockoutFormat().AsFormat(EventTime.ToAleFormat());
    }
}
