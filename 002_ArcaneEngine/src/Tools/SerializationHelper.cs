/*
 * Deserializes an XML file into T with XmlSerializer and closes the file afterwards. A missing
 * file or malformed XML throws out of LoadFile.
 */
using System.IO;
using System.Xml.Serialization;

namespace Arcane.Engine.Tools
{
    /// <summary>
    /// Loads the XML config files.
    /// </summary>
    public static class SerializationHelper
    {
        public static T LoadFile<T>(string Path)
        {
            using (FileStream Stream = File.OpenRead(Path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(Stream);
            }
        }
    }
}
