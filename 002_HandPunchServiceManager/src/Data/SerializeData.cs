/*
 * Turns an object into XML text with XmlSerializer, and turns that text back into an object of the
 * same type.
 */
using System.IO;
using System.Xml.Serialization;

namespace HandPunchServiceManager.Data
{
    public class SerializeData
    {
        public string ConvertToString<T>(T value)
        {
            var Serializer = new XmlSerializer(typeof(T));
            var StrWriter = new StringWriter();

            Serializer.Serialize(StrWriter, value);

            return StrWriter.ToString();
        }


        public T ConvertFromString<T>(string str)
        {
            var Serializer = new XmlSerializer(typeof(T));
            // Throws InvalidOperationException when the text is not valid XML for T.
            return (T)Serializer.Deserialize(new StringReader(str));
        } 
    }
}
