/*
 * Exercises static helpers for enum lookup and attributes, XML serialization round trips, and
 * FileContent's stream reading and byte-to-string conversion. The small nested types below serve
 * as fixtures.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using TrackIt.Core.BLL.FileStorage;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class CommonTests
    {
        /// <summary>
        /// Red carries a Description and Green is non-browsable, so each attribute helper sees one
        /// member that has the attribute and one that lacks it.
        /// </summary>
        public enum Colour
        {
            [Description("Bright red")] Red = 1,
            [Browsable(false)] Green = 2
        }

        [Serializable]
        public class Note
        {
            public string Title { get; set; }
            public int Count { get; set; }
        }

        public class NotSerializableNote
        {
            public string Title { get; set; }
        }

        [Fact]
        public void EnumHelpers()
        {
            Assert.Equal(Colour.Green, EnumOperation.GetEnum<Colour>("Green"));
            // Name lookup is case-sensitive: a near miss returns the zero value, which is not a
            // declared member, and does not throw.
            Assert.Equal((Colour)0, EnumOperation.GetEnum<Colour>("green"));
            Assert.Equal("Bright red", EnumOperation.GetDescription(Colour.Red));
            // Without a Description attribute the member name itself is returned.
            Assert.Equal("Green", EnumOperation.GetDescription(Colour.Green));
            Assert.NotNull(EnumOperation.GetAttribute<Colour, BrowsableAttribute>(Colour.Green));
            Assert.Null(EnumOperation.GetAttribute<Colour, BrowsableAttribute>(Colour.Red));
            // A value that names no member has no field to read attributes from.
            Assert.Throws<NullReferenceException>(() => EnumOperation.GetAttribute<Colour, BrowsableAttribute>((Colour)7));
        }

        [Fact]
        public void XmlRoundTrip()
        {
            var xml = SerializeHelper.GetXmlFromObject(new Note { Title = "a<b", Count = 3 });
            // The output begins directly at the root element, with no XML declaration before it.
            Assert.StartsWith("<Note>", xml);
            var note = SerializeHelper.GetObjectFromXml<Note>(xml);
            Assert.Equal("a<b", note.Title);
            Assert.Equal(3, note.Count);

            // A type without [Serializable] gives an empty string when serialized and null when
            // deserialized, not an exception.
            Assert.Equal("", SerializeHelper.GetXmlFromObject(new NotSerializableNote { Title = "x" }));
            Assert.Null(SerializeHelper.GetObjectFromXml<NotSerializableNote>("<NotSerializableNote />"));
        }

        [Fact]
        public void FileContentReadsAndEncodes()
        {
            // The data is 102400 bytes (100 × 1024) cycling through 0..250, so a chunk dropped or
            // repeated at any power-of-two buffer boundary changes the content.
            var data = Enumerable.Range(0, 100 * 1024).Select(i => (byte)(i % 251)).ToArray();
            Assert.Equal(data, FileContent.ReadFromStream(new MemoryStream(data)));

            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                var content = new FileContent(path);
                Assert.Equal(data, content.RawBytes);
                // The conversion to a string and back must be lossless for every byte value, not
                // only for bytes that form valid text.
                Assert.Equal(data, FileContent.GetBytes(FileContent.GetString(content.RawBytes)));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
