using System;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Структура, описывающая событие из журнала.
    /// </summary>
    public struct EventLogItem
    {
        /// <summary>
        /// What the Security log writes for a field that has no value.
        /// </summary>
        public const string PropertyEmptyValue = "-";

        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Источник события.
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Дата события.
        /// </summary>
        public DateTime TimeCreated { get; set; }

        /// <summary>
        /// Целевой аккаунт.
        /// </summary>
        public string TargetUserName { get; set; }

        /// <summary>
        /// Дополнительные свойства.
        /// </summary>
        public string[] AdditionalProperties { get; set; }
    }
}
