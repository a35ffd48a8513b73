using System;
using System.IO;

namespace SubtitleClient
{
    /// <summary>
    /// The movie hash the subtitle service matches on.
    /// </summary>
    public static class Hasher
    {
        private const int ChunkSize = 65536;

        /// <summary>
        /// The file's size plus the 64-bit little-endian sums of its first and last 64 KiB, as 16
        /// hex digits.
        /// </summary>
        public static string ComputeMovieHash(string filename)
        {
            using (FileStream stream = File.OpenRead(filename))
            {
                ulong hash = (ulong)stream.Length;
                hash += SumChunk(stream, 0);
                hash += SumChunk(stream, Math.Max(0, stream.Length - ChunkSize));
                return hash.ToString("x16");
            }
        }

        private static ulong SumChunk(FileStream stream, long position)
        {
            byte[] buffer = new byte[ChunkSize];
            stream.Position = position;
            int read = 0, count;
            while (read < ChunkSize && (count = stream.Read(buffer, read, ChunkSize - read)) > 0)
                read += count;
            ulong sum = 0;
            for (int i = 0; i + 8 <= read; i += 8)
                sum += BitConverter.ToUInt64(buffer, i);
            return sum;
        }
    }
}
