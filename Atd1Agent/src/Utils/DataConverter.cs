/*
 * Reads a stream from its current position to the end into a new byte array; the given stream is
 * left open.
 */
using System.IO;

namespace Atd1Agent.Utils
{
    public static class DataConverter
    {
        /// <summary>
        /// ストリームを最後まで読んでバイト列にする
        /// </summary>
        public static byte[] GetBytes(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
