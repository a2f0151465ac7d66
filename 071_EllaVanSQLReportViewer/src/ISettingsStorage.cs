namespace EllaVan.SQLReportViewer
{
    public interface ISettingsStorage<T>
    {
        bool TryLoad(string path, out T settings);

        void Save(string path, T settings);
    }
}
