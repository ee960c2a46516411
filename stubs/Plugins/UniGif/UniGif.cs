// Stand-in for the UniGif asset: the GIF frames are decoded by StbImageSharp into textures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
        public float m_delaySec;

        public GifTexture(Texture2D texture2d, float delaySec)
        {
            m_texture2d = texture2d;
            m_delaySec = delaySec;
        }
    }

    /// <summary>
    /// Calls back with the frames, the loop count (0: loop forever) and the image size; a file that
    /// does not decode gets no call back.
    /// </summary>
    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback)
    {
        var list = new List<GifTexture>();
        int width = 0, height = 0;
        try
        {
            using (var stream = new MemoryStream(bytes))
            {
                foreach (AnimatedFrameResult frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                {
                    width = frame.Width;
                    height = frame.Height;
                    var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                    var pixels = new Color32[width * height];
                    // Decoded rows run top down, texture rows bottom up.
                    for (int y = 0; y < height; y++)
                    {
                        int src = (height - 1 - y) * width * 4;
                        for (int x = 0; x < width; x++, src += 4)
                            pixels[y * width + x] = new Color32(frame.Data[src], frame.Data[src + 1], frame.Data[src + 2], frame.Data[src + 3]);
                    }
                    texture.SetPixels32(pixels);
                    texture.Apply();
                    list.Add(new GifTexture(texture, frame.DelayInMs / 1000f));
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        yield return null;
        if (list.Count > 0)
            callback?.Invoke(list, 0, width, height);
    }
}
