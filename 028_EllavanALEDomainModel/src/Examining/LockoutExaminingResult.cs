using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining
{
    /// <summary>
    /// Collects the lockout reasons that were found and the computers that were not examined.
    /// </summary>
    public class LockoutExaminingResult
    {
        private readonly List<LockoutReasonBase> _reasons;
        private readonly List<Computer> _skippedComputers;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public LockoutExaminingResult()
        {
            _reasons = new List<LockoutReasonBase>();
            _skippedComputers = new List<Computer>();
        }

        /// <summary>
        /// Все возможные причины для блокировки пользователя.
        /// </summary>
        public IReadOnlyCollection<LockoutReasonBase> Reasons => _reasons;

        /// <summary>
        /// Компьютеры, на которых обследование не выполнялось.
        /// </summary>
        public IReadOnlyCollection<Computer> SkippedComputers => _skippedComputers;

        /// <summary>
        /// Добавляет причину блокировки аккаунта.
        /// </summary>
        public void AddReason(LockoutReasonBase reason)
        {
            // The list is locked so that reasons can be added from more than one thread at once.
            lock (_reasons)
            {
                _reasons.Add(reason);
            }
        }

        /// <summary>
        /// Добавляет имя исключённого из обследования компьютера.
        /// </summary>
        public void SkipComputer(Computer computer)
        {
            // This add takes no lock.
            _skippedComputers.Add(computer);
        }
    }
}
