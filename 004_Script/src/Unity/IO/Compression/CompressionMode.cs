/*
 * Chooses whether a compression stream decompresses or compresses.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }
}
