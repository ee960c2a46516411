/*
 * Deflate block types, numbered as in the two-bit block type field of the block header.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2
    }
}
