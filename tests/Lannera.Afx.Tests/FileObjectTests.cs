/*
 * Serializes a FileObject with BinaryFormatter into memory, rewinds the stream and deserializes
 * it. It then checks that each property that was set survives, once with content bytes and once
 * with null content.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Lannera.Afx.ComponentModel;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class FileObjectTests
    {
        [Theory]
        [InlineData(new byte[] { 1, 2, 3 })]
        [InlineData(null)]
        public void RoundTripsThroughBinaryFormatter(byte[] content)
        {
            var file = new FileObject { ID = 42, Name = "r", Extension = ".pdf", FullName = "/f/r.pdf",
                Length = 3, Content = content, MimeType = "application/pdf", Uri = "http://h/r.pdf" };
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();

            formatter.Serialize(stream, file);
            // Deserialize reads from the current position, so the stream must go back to the start
            // after writing.
            stream.Position = 0;
            var copy = (FileObject)formatter.Deserialize(stream);

            Assert.Equal(42, copy.ID);
            Assert.Equal("r", copy.Name);
            Assert.Equal(".pdf", copy.Extension);
            Assert.Equal("/f/r.pdf", copy.FullName);
            Assert.Equal(3, copy.Length);
            Assert.Equal(content, copy.Content);
            Assert.Equal("application/pdf", copy.MimeType);
            Assert.Equal("http://h/r.pdf", copy.Uri);
        }
    }
}
