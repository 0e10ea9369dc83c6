using System.Xml.Serialization;

namespace Oblatix.CyveTor.Shared.Xml;

/// <summary>
/// XML serialization of <typeparamref name="T"/> from a string in memory.
/// </summary>
public class MemoryXmlSerializer<T>
{
    private readonly XmlSerializer _serializer = new(typeof(T));

    public T Deserialize(string xml)
    {
        using var reader = new StringReader(xml);
        return (T)_serializer.Deserialize(reader)!;
    }
}
