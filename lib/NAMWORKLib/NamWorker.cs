using System;
using System.Text;

namespace NAMWORKLib
{
    /// <summary>
    /// Encodes the secrets the settings store (SMTP user and password): SetWorker2 encodes,
    /// GetWorker2 gives the text back. The encoding is this project's own: the UTF-8 bytes mixed
    /// with a running key, as base64 (so an encoded value never holds a comma).
    /// </summary>
    public class NamWorker
    {
        public string SetWorker2(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Convert.ToBase64String(Mix(Encoding.UTF8.GetBytes(value)));
        }

        public string GetWorker2(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Encoding.UTF8.GetString(Mix(Convert.FromBase64String(value)));
        }

        /// <summary>
        /// The older pair of names for the same encoding; the directory importer's password uses them.
        /// </summary>
        public string SetWorker(string value) => this.SetWorker2(value);

        public string GetWorker(string value) => this.GetWorker2(value);

        private static byte[] Mix(byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)(0x5A + 31 * i);
            return bytes;
        }
    }

    /// <summary>
    /// The creatable class of <see cref="NamWorker"/>, as the code names it.
    /// </summary>
    public class NamWorkerClass : NamWorker
    {
    }
}
