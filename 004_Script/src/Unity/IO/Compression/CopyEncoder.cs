/*
 * Writes deflate stored blocks. Each block has a 3-bit header (final flag, type 00), byte-boundary
 * padding, the 16-bit length and its ones' complement, then raw input bytes; the input is advanced
 * by the amount copied.
 */
using System;

namespace Unity.IO.Compression
{
    internal class CopyEncoder
    {
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;
        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int num = 0;
            if (input != null)
            {
                // The copy is capped by free output space minus 5 and BitsInBuffer, and at 65531
                // (65536 minus 5). For example, 100 input bytes with 50 free gives 45. A null
                // input writes an empty block.
                num = Math.Min(input.Count, output.FreeBytes - 5 - output.BitsInBuffer);
                if (num > 65531)
                {
                    num = 65531;
                }
            }
            if (isFinal)
            {
                output.WriteBits(3, 1U);
            }
            else
            {
                output.WriteBits(3, 0U);
            }
            output.FlushBits();
            WriteLenNLen((ushort)num, output);
            if (input != null && num > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, num);
                input.ConsumeBytes(num);
            }
        }

        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            ushort value = (ushort)(~len);
            output.WriteUInt16(value);
        }
    }
}
