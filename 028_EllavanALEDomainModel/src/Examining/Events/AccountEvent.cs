using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Базовый класс события, связанного с аккаунтом пользователя.
    /// </summary>
    public abstract class AccountEvent
    {
        /// <summary>
        /// Значение, используемое для заполнения полей, отсутствующих в событиях.
        /// </summary>
        public const string MissingValue = "-";

        /// <summary>
        /// The source computer is fixed when the event is created and is exposed through
        /// SourceEvent.
        /// </summary>
        private readonly Computer _sourceComputer;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        protected AccountEvent(Computer sourceComputer, EventLogItem eventItem)
        {
            // Id and EventTime are read from this struct copy, so they keep the values it had when
            // the event was created.
            EventItem = eventItem;
            _sourceComputer = sourceComputer;
            // Subclasses override Description, and the base value is an empty string.
            Description = string.Empty;
        }

        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public int Id => EventItem.Id;

        /// <summary>
        /// Компьютер-источник события.
        /// </summary>
        public Computer SourceEvent => _sourceComputer;

        /// <summary>
        /// Дата события.
        /// </summary>
        public System.DateTime EventTime => EventItem.TimeCreated;

        /// <summary>
        /// Сведения о событии.
        /// </summary>
        public EventLogItem EventItem { get; }

        /// <summary>
        /// Возвращает текстовое описание события.
        /// </summary>
        public virtual string Description { get; }

        /// <summary>
        /// Возвращает строковое представление класса.
        /// </summary>
        public override string ToString()
        {
            // Description is read on every call, so subclasses that build it from resources also
            // do that work on every call.
            return $"{Id}: {Description}";
        }
    }
}
