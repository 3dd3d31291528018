/*
 * Checks the resolver through a serializer declared for object. A type that is not listed as known
 * must be written under its CLR name and namespace and still read back. A listed known type must
 * keep its declared contract name. XML naming a type that nothing resolves must fail to
 * deserialize. The first two cases write and read through one stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using VELTATIA.DRALEVO.Viewer.Service.Base;
using Xunit;

namespace Tests
{
    [DataContract]
    public class Unlisted
    {
        [DataMember]
        public string Text { get; set; }
    }

    [DataContract(Name = "Listed", Namespace = "urn:listed")]
    public class Known
    {
        [DataMember]
        public int Number { get; set; }
    }

    public class DynamicDataContractResolverTests
    {
        private static DataContractSerializer Serializer(params Type[] knownTypes)
        {
            return new DataContractSerializer(typeof(object), new DataContractSerializerSettings
            {
                DataContractResolver = DynamicDataContractResolver.Instance,
                KnownTypes = knownTypes
            });
        }

        private static object RoundTrip(DataContractSerializer serializer, object value, out string xml)
        {
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            xml = Encoding.UTF8.GetString(stream.ToArray());
            // ReadObject starts at the current position, which is the end of the stream after
            // writing, so it must be rewound.
            stream.Position = 0;
            return serializer.ReadObject(stream);
        }

        [Fact]
        public void UnlistedTypeIsWrittenUnderItsClrNameAndReadBackThroughTheRegistry()
        {
            var read = RoundTrip(Serializer(), new Unlisted { Text = "hello" }, out var xml);

            // The type attribute holds a generated prefix, so only the local name after the colon
            // and the namespace declaration's value are matched.
            Assert.Contains(":Unlisted\"", xml);
            Assert.Contains("=\"Tests\"", xml);
            Assert.Equal("hello", Assert.IsType<Unlisted>(read).Text);
        }

        [Fact]
        public void KnownTypeKeepsItsContractName()
        {
            var read = RoundTrip(Serializer(typeof(Known)), new Known { Number = 7 }, out var xml);

            Assert.Contains(":Listed\"", xml);
            Assert.Contains("=\"urn:listed\"", xml);
            Assert.Equal(7, Assert.IsType<Known>(read).Number);
        }

        [Fact]
        public void TypeNeitherRegisteredNorKnownIsRefused()
        {
            var xml = "<anyType xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:a=\"urn:none\" i:type=\"a:Missing\" xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/\" />";

            // The XML names type Missing in namespace urn:none, so the read must throw.
            Assert.Throws<SerializationException>(() => Serializer().ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        }
    }
}
