/*
 * Loads a string table from a manifest resource of the executing assembly once, in the static
 * constructor, and keeps its bytes in ResourceData. GetString then decodes those bytes as UTF-8 on
 * each call and returns the text after the first line that starts with "id=". BufferPool.Unpack
 * does the reading by copying the whole stream into memory.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;

namespace CydaRen.Checksums
{
    internal sealed class EmbeddedResourceLoader
    {
        internal static readonly byte[] ResourceData;
        internal readonly int Reserved;

        static EmbeddedResourceLoader()
        {
            if (EmbeddedResourceLoader.ResourceData == null)
            {
                string rname = "TFRfUmVwYWlyVG9vbCQ=";
                byte[] bytes = global::System.Convert.FromBase64String(rname);
                rname = global::System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // If no resource has this name, GetManifestResourceStream returns null and CopyTo
                // in Unpack throws, so the type initializer fails and each later GetString call
                // throws TypeInitializationException.
                global::System.IO.Stream resStream = global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(rname);
                EmbeddedResourceLoader.ResourceData = BufferPool.Unpack(97L, resStream);
            }
        }

        public EmbeddedResourceLoader()
        {
        }

        /// <summary>
        /// Returns the string of the given id from the string table, one "id=text" a line.
        /// </summary>
        internal static string GetString(int id)
        {
            // The trailing "=" keeps id 23 from matching a line such as "230=..." because "23=" is
            // not its prefix.
            string prefix = id.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + "=";
            foreach (string line in Encoding.UTF8.GetString(EmbeddedResourceLoader.ResourceData).Split('\n'))
            {
                if (line.StartsWith(prefix, StringComparison.Ordinal))
                    return line.Substring(prefix.Length).TrimEnd('\r');
            }
            // Unknown ids yield null, and callers that pass the result to string.Format as the
            // format then get ArgumentNullException.
            return null;
        }
    }

    internal sealed class BufferPool
    {
        private static readonly object syncRoot = new object();
        private static readonly int maxLength;
        private static readonly int blockSize;
        private static readonly MemoryStream inputStream;
        private static readonly MemoryStream outputStream;
        private static readonly byte flags;

        static BufferPool()
        {
            BufferPool.inputStream = EmptyStreamHolder.EmptyStream;
            BufferPool.outputStream = EmptyStreamHolder.EmptyStream;
            BufferPool.maxLength = global::System.Int32.MaxValue;
            BufferPool.blockSize = 810496;
            BufferPool.inputStream = new MemoryStream(0);
            BufferPool.outputStream = new MemoryStream(0);
        }

        public BufferPool()
        {
        }

        /// <summary>
        /// Reads the whole resource stream; the string table is shipped as plain text, so no key is applied.
        /// </summary>
        internal static byte[] Unpack(long key, Stream stream)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                // Copies from the stream's current position to its end, using blockSize bytes as
                // the copy buffer.
                stream.CopyTo(buffer, BufferPool.blockSize);
                return buffer.ToArray();
            }
        }
    }

    internal sealed class EmptyStreamHolder
    {
        internal static MemoryStream EmptyStream;
    }
}
