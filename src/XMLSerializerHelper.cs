/*
 * Writes an object as XML to a file, using its runtime type for the serializer and closing the
 * StreamWriter afterwards.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public static class XMLSerializerHelper
{
    public static void SerializeObject<Ty>(Ty objectToSerialize, string fileName)
    {
        XmlSerializer serializer = new XmlSerializer(objectToSerialize.GetType());
        using (TextWriter writer = new StreamWriter(fileName))
            serializer.Serialize(writer, objectToSerialize);
    }
}
