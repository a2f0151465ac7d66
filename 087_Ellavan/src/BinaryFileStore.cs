/*
 * Saves objects to binary-formatted files in one folder and reads them back, naming each file from
 * the caller's name plus a fixed suffix. Save and Load build the path the same way, so an object
 * saved under a name loads under that name.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.SQLA.Common.Helpers;

internal sealed class BinaryFileStore
{
    private string folderPath = string.Empty;

    public BinaryFileStore(string folderPath)
    {
        this.folderPath = folderPath;
    }

    public void Save<T>(T item, string name)
    {
        string filePath = Path.Combine(folderPath, name + ResourceStrings2.GetString(-49805908));
        BinaryFormatter formatter = new BinaryFormatter();
        FileHelper.Save<T>(filePath, formatter, item);
    }

    public T Load<T>(string name)
    {
        string path = Path.Combine(folderPath, name + ResourceStrings2.GetString(-49805908));
        BinaryFormatter formatter = new BinaryFormatter();
        // The lambda gives default(T) as the fallback value for FileHelper.Load, which is null for
        // reference types.
        return FileHelper.Load<T>(path, formatter, () => default(T));
    }
}
