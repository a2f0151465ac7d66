namespace sessioninterfaces
{
    public interface IEMCUpgradeActions
    {
        /// <summary>
        /// Call this before PerformUpgradeActions so the silent mode and console state are known.
        /// </summary>
        void InitData(bool setup_silent_mode, bool _isMMCOpened);

        void PerformUpgradeActions();
    }
}
