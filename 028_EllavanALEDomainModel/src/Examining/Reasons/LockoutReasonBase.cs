using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining.Reasons
{
    /// <summary>
    /// Причина блокировки аккаунта пользователя.
    /// </summary>
    public abstract class LockoutReasonBase
    {
        private readonly Computer _workstation;

        /// <summary>
        /// The workstation is stored exactly as given and may be null.
        /// </summary>
        protected LockoutReasonBase(Computer workstation)
        {
            _workstation = workstation;
        }

        /// <summary>
        /// Компьютер, который вызвал неудачный логон.
        /// </summary>
        public Computer Workstation => _workstation;

        /// <summary>
        /// Возвращает текстовое описание причины.
        /// </summary>
        public abstract string Description { get; }
    }
}
