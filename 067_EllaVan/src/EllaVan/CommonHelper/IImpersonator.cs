namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Runs code under another identity between Impersonate and Undo.
    /// </summary>
    public interface IImpersonator
    {
        void Impersonate();

        void Undo();
    }
}
