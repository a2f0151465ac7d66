using System;
using System.IO;
using System.Xml;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;

/// <summary>
/// A local report file. Its settings are the elements of the report definition, by local name; the id and
/// the required name are read under the same setting names that ConfigurationStore reads on the server, and
/// both go up with the report as properties of those names.
/// </summary>
internal sealed class ConfigurationFile : NamedReference, IConfigSource, ICatalogItemAccessor
{
    private readonly XmlDocument document = new XmlDocument();

    public ConfigurationFile(string fileName)
        : base(fileName, ItemPath2.CreateEncoded(fileName))
    {
        document.XmlResolver = null;
        document.Load(fileName);
    }

    private string GetSettingValue(string name)
    {
        foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("*"))
        {
            if (element.LocalName == name)
            {
                return element.InnerText;
            }
        }
        return null;
    }

    public Guid? TryGetId()
    {
        string value = GetSettingValue(StringResolver.GetString(-1851572016));
        Guid id;
        if (value == null || !Guid.TryParse(value, out id))
        {
            return null;
        }
        return id;
    }

    public Guid GetId()
    {
        Guid? id = TryGetId();
        if (!id.HasValue)
        {
            throw new SettingExceptions.SettingNotSetException(StringResolver.GetString(-1851572016));
        }
        return id.Value;
    }

    public string GetRequiredName()
    {
        string value = GetSettingValue(StringResolver.GetString(-1851570396));
        if (value == null)
        {
            throw new SettingExceptions.SettingNotSetException(StringResolver.GetString(-1851570396));
        }
        return value;
    }

    public byte[] GetContents()
    {
        return File.ReadAllBytes(Key());
    }

    public Property[] GetProperties()
    {
        return new[]
        {
            new Property { Name = StringResolver.GetString(-1851572016), Value = GetId().ToString() },
            new Property { Name = StringResolver.GetString(-1851570396), Value = GetRequiredName() }
        };
    }
}
