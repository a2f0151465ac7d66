using PrivaLio;

namespace sessioninterfaces
{
    public interface INCMProductUpgrageActions2 : INCMProductUpgrageActions
    {
        /// <summary>
        /// Adds the install step to the older upgrade contract.
        /// </summary>
        void PerformInstallAction();
    }
}
