/*
 * Constants for the gzip header and trailer.
 */
namespace Unity.IO.Compression
{
    internal static class GZipConstants
    {
        internal const int CompressionLevel_3 = 3;
        internal const int CompressionLevel_10 = 10;
        /// <summary>
        /// The trailer length wraps modulo 2^32, so a 5 GiB input records 1 GiB.
        /// </summary>
        internal const long FileLengthModulo = 0x100000000L;
        /// <summary>
        /// ID1 and ID2 are the gzip magic bytes.
        /// </summary>
        internal const byte ID1 = 31;
        internal const byte ID2 = 139;
        internal const byte Deflate = 8;
        internal const int Xfl_HeaderPos = 8;
        internal const byte Xfl_FastestAlgorithm = 4;
        internal const byte Xfl_MaxCompressionSlowestAlgorithm = 2;
    }
}
