using System.IO;
using System.Xml.Serialization;

namespace DesktopApp.Services
{
    /// <summary>
    /// Writes and reads a settings object as an XML file.
    /// </summary>
    public static class XmlSerializerService
    {
        public static void SerializeToXml<T>(string fileName, T data)
        {
            using var stream = File.Create(fileName);
            new XmlSerializer(typeof(T)).Serialize(stream, data);
        }

        /// <summary>
        /// Null when the file cannot be read as a T.
        /// </summary>
        public static T? DeserializeFromXml<T>(string fileName) where T : class
        {
            try
            {
                using var stream = File.OpenRead(fileName);
                return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
