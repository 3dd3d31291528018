/*
 * Round-trips a note made from the command-line arguments, joined by spaces, through a serializer
 * declared for object, printing the XML and then the text read back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using VELTATIA.DRALEVO.Viewer.Service.Base;

namespace Example
{
    [DataContract]
    public class Note
    {
        [DataMember]
        public string Text { get; set; }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            // No known types: Note is found through the registry of the application's folder.
            var serializer = new DataContractSerializer(typeof(object), new DataContractSerializerSettings
            {
                DataContractResolver = DynamicDataContractResolver.Instance
            });

            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer))
            {
                serializer.WriteObject(xml, new Note { Text = string.Join(" ", args) });
            }
            // The XmlWriter above is disposed first, which flushes it, so the XML is complete
            // before it is printed and parsed again.
            Console.WriteLine(writer);

            using (var reader = XmlReader.Create(new StringReader(writer.ToString())))
            {
                var note = (Note)serializer.ReadObject(reader);
                Console.WriteLine(note.Text);
            }
        }
    }
}
