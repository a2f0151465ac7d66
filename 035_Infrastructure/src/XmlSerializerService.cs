using System;
using System.IO;
using System.Xml.Serialization;
using Ellavan.ALE.Infrastructure.API.Services;

/// <summary>
/// Serializes and deserializes objects. Uses XML serialization.
/// </summary>
internal sealed class XmlSerializerService : ISerializer
{
    /// <summary>
    /// Serializes object to an XML string.
    /// </summary>
    /// <param name="serializableObject">Object to serialize.</param>
    /// <returns>XML string representing your object.</returns>
    public string Serialize(object serializableObject)
    {
        // The writer produces UTF-16 text, so the XML declaration states utf-16 encoding.
        using (StringWriter stringWriter = new StringWriter())
        {
            try
            {
                // The runtime type is used, so derived-class members are written; a null argument
                // throws NullReferenceException here, outside the catch.
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                serializer.Serialize(stringWriter, serializableObject);
            }
            catch (InvalidOperationException serEx)
            {
                // Only InvalidOperationException, which XmlSerializer raises for unsupported types
                // or write failures, is wrapped as ServiceException.
                throw new ServiceException("Could not serialize object of type " + serializableObject.GetType().Name + ".", serEx);
            }

            return stringWriter.ToString();
        }
    }

    /// <summary>
    /// Deserializes string to an object of given type.
    /// Target type should be XML-serializable due to serialization mechanism.
    /// </summary>
    /// <typeparam name="T">Tye of object to deserialize.</typeparam>
    /// <param name="xmlData">XML string with serialized object.</param>
    /// <returns>Deserialized object.</returns>
    public T Deserialize<T>(string xmlData)
    {
        // The cast throws InvalidCastException if the XML yields an object not assignable to T.
        return (T)Deserialize(xmlData, typeof(T));
    }

    /// <summary>
    /// Deserializes string to an object of given type.
    /// Target type should be XML-serializable due to serialization mechanism.
    /// </summary>
    /// <param name="xmlData">XML string with serialized object.</param>
    /// <param name="type">Tye of object to deserialize.</param>
    /// <returns>Deserialized object.</returns>

    public object Deserialize(string xmlData, Type type)
    {
        using (StringReader stringReader = new StringReader(xmlData))
        {
            // Constructed outside the try, so an unserializable type surfaces its raw
            // InvalidOperationException instead of a ServiceException.
            XmlSerializer serializer = new XmlSerializer(type);
            try
            {
                // Malformed XML is reported by XmlSerializer as InvalidOperationException and so
                // becomes a ServiceException.
                return serializer.Deserialize(stringReader);
            }
            catch (InvalidOperationException serEx)
            {
                throw new ServiceException("Could not deserialize object to type " + type.Name + ".", serEx);
            }
        }
    }
}
