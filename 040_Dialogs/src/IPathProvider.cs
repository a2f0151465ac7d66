/// <summary>
/// Declares six methods, each returning a directory path as a string.
/// </summary>
public interface IPathProvider
{
    string BaseDirectory();

    string DataDirectory();

    string SettingsDirectory();

    string CacheDirectory();

    string LogDirectory();

    string RuntimeDirectory();
}
