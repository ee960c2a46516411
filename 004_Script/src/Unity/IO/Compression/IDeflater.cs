/*
 * Disposable deflate engine: supply input when it needs more, pull compressed output, then call
 * Finish with an output buffer.
 */
using System;

namespace Unity.IO.Compression
{
    internal interface IDeflater : IDisposable
    {
        bool NeedsInput();
        void SetInput(byte[] inputBuffer, int startIndex, int count);
        int GetDeflateOutput(byte[] outputBuffer);
        bool Finish(byte[] outputBuffer, out int bytesRead);
    }
}
