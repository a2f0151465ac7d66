namespace UAVR.Common.InstalledProductsSearcher
{
    /// <summary>
    /// Where Windows keeps the installed products: one subkey per product under Uninstall, for
    /// 64-bit and for 32-bit installers.
    /// </summary>
    public abstract partial class BaseInstalledProductSearcher
    {
        protected const string RegPathX64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        protected const string RegPathX32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        protected const string RegValueDisplayName = "DisplayName";
        protected const string RegValueVersionName = "DisplayVersion";
    }
}
