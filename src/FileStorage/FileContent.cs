/*
 * Holds a file's bytes in memory as a serializable object, filled from an array, a file path or a
 * stream. Static Base64 helpers carry those bytes through text. ReadFromStream copies any stream
 * into a byte array in fixed-size chunks.
 */
using System;
using System.IO;

namespace TrackIt.Core.BLL.FileStorage
{
    [Serializable]
    public class FileContent
    {
        byte[] _rawBytes = null;

        public FileContent() {}

        public FileContent(byte[] rawBytes)
        {
            this._rawBytes = rawBytes;            
        }

        public FileContent(string path)
        {
            // The whole file is read into memory at once, and File.ReadAllBytes throws if the path
            // is missing or unreadable.
            this._rawBytes = System.IO.File.ReadAllBytes(path);
        }

        public byte[] RawBytes
        {
            get { return this._rawBytes; }
            set { this._rawBytes = value; }
        }

        

        public static byte[] GetBytes(string str)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64.
            return Convert.FromBase64String(str);
        }

        public static string GetString(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static byte[] ReadFromStream(Stream stream)
        {
            // By using this buffer, a big file can be uploaded without too much overhead.
            var buffer = new byte[32768];

            using (var memoryStream = new MemoryStream())
            {
                while (true)
                {
                    // Read may return fewer bytes than requested, so only the bytes actually read
                    // are written. A return of 0 marks the end of the stream. The stream is read
                    // from its current position and is left open for its owner.
                    var read = stream.Read(buffer, 0, buffer.Length);

                    if (read <= 0)
                        return memoryStream.ToArray();

                    memoryStream.Write(buffer, 0, read);
                }
            }
        }
    }
}
