/*
 * Keeps image bytes under generated IDs and removes duplicates, so identical images share one ID.
 * A new image is compared only against stored images of the same byte length, and then by MD5
 * hash. Hashes are cached per ID and may be computed lazily. ReBuildDic clears the store and walks
 * the instruction data. It writes a fresh ID back into every image item, every page background on
 * a page that doesn't use the global style, and the global style background.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Script.InstructionMaker
{
public class Ins_ImageResources
{
    /// <summary>
    /// One MD5 instance does all hashing here; hashes are only used to compare image contents,
    /// never as IDs.
    /// </summary>
    private MD5 _md5 = MD5.Create();
    /// <summary>
    /// The count of this dictionary sets the number in each new ID that AddImageData makes.
    /// </summary>
    private Dictionary<string, byte[]> _imageIdToDataDic = new Dictionary<string, byte[]>();
    public Dictionary<string, byte[]> ImageIdToDataDic => _imageIdToDataDic;
    /// <summary>
    /// This can lack an entry for an ID that AddImageData stored without computing a hash;
    /// GetImageHash fills such gaps on demand.
    /// </summary>
    private Dictionary<string, byte[]> _imageIdToHashDic = new Dictionary<string, byte[]>();

    public void Clear()
    {
        _imageIdToDataDic.Clear();
        _imageIdToHashDic.Clear();
    }

    /// <summary>
    /// Hashes eagerly and stores under the caller's ID; Dictionary.Add throws if either dictionary
    /// already has that ID.
    /// </summary>
    public void AddImageDataWithId(string imageId, byte[] imageData)
    {
        var imageHash = _md5.ComputeHash(imageData);
        _imageIdToDataDic.Add(imageId, imageData);
        _imageIdToHashDic.Add(imageId, imageHash);
    }

    /// <summary>
    /// add imageData to dic. merge
    /// </summary>
    /// <returns>imageId</returns>
    public string AddImageData(byte[] imageData)
    {
        // The incoming data is hashed at most once, and only when some stored image has the same
        // byte length.
        byte[] imageHashMemo = null;

        foreach (var pair in _imageIdToDataDic)
        {
            // Images of different lengths can't be identical, so they are skipped without any
            // hashing.
            if (pair.Value.Length != imageData.Length)
            {
                continue;
            }

            // lazy compute hash
            if (imageHashMemo == null)
            {
                imageHashMemo = _md5.ComputeHash(imageData);
            }

            var existingImageId = pair.Key;
            var hashImage = GetImageHash(existingImageId);
            if (AreImageHashesSame(imageHashMemo, hashImage))
            {
                // Already added. return image Id
                return existingImageId;
            }
        }

        string imageExtension = null;

        // The extension is the decoded format's name in lower case, e.g. PNG data gives "png";
        // data that System.Drawing can't decode falls back to "png".
        try
        {
            using (var ms = new MemoryStream(imageData))
            {
                var image = Image.FromStream(ms);
                imageExtension = new ImageFormatConverter().ConvertToString(image.RawFormat).ToLower();
            }
        }
        catch
        {
            imageExtension = "png";
        }

        // With two images already stored, a new PNG gets "ImageResource/3.png".
        string imageId = string.Format("ImageResource/{0}.{1}", (_imageIdToDataDic.Count + 1), imageExtension);
        _imageIdToDataDic.Add(imageId, imageData);
        // When no stored image matched in length, no hash was computed; GetImageHash computes it
        // later if a comparison needs it.
        if (imageHashMemo != null)
        {
            _imageIdToHashDic.Add(imageId, imageHashMemo);
        }

        return imageId;
    }

    /// <summary>
    /// Returns the cached hash, or computes and caches it; throws if the ID has no stored data.
    /// </summary>
    private byte[] GetImageHash(string imageId)
    {
        byte[] imageData;
        if (!_imageIdToDataDic.TryGetValue(imageId, out imageData))
        {
            throw new System.Exception("ImageId " + imageId + " is not in the image resource dictionary.");
        }

        byte[] imageHash;
        if (!_imageIdToHashDic.TryGetValue(imageId, out imageHash))
        {
            imageHash = _md5.ComputeHash(imageData);
            _imageIdToHashDic.Add(imageId, imageHash);
        }

        return imageHash;
    }

    public bool TryGetImageData(string imageId, out byte[] imageData)
    {
        return _imageIdToDataDic.TryGetValue(imageId, out imageData);
    }

    /// <summary>
    /// Compares over the first array's length; both arrays are MD5 outputs, so both are 16 bytes.
    /// </summary>
    private bool AreImageHashesSame(byte[] image1Hash, byte[] image2Hash)
    {
        for (int i = 0; i < image1Hash.Length; i++)
        {
            if (image1Hash[i] != image2Hash[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Covert All Image to imageId +ImageData Pair.
    /// </summary>
    public void ReBuildDic(Ins_InsData ins_data)
    {
        // Clearing first restarts numbering at 1 and drops images that nothing references anymore.
        Clear();

        foreach (var pageItemData in ins_data.PageDataList)
        {
            foreach (var slotItemData in pageItemData.SlotDataList)
            {
                foreach (var contentItemData in slotItemData.ContentDataList)
                {
                    Ins_ImageItemData imageItem = contentItemData as Ins_ImageItemData;

                    if (imageItem != null)
                    {
                        // An image item without cached bytes is logged and keeps its old ID.
                        if (imageItem.CachedImageData == null)
                        {
                            Debug.LogException(new System.Exception("Image data is null for id " + imageItem.ImageId + "."));
                            continue;
                        }
                        else
                        {
                            // Identical images on different items end up with the same ID.
                            imageItem.ImageId = AddImageData(imageItem.CachedImageData);
                        }
                    }
                }
            }

            // A page's own background counts only when the page doesn't use the global style.
            if (!pageItemData.IsUseGlobalStyle)
            {
                if (pageItemData.PageBgImageData != null)
                    pageItemData.PageBgImageId = AddImageData(pageItemData.PageBgImageData);
            }
        }

        if (ins_data.StyleData.PageBgImageData != null)
        {
            ins_data.StyleData.PageBgImageId = AddImageData(ins_data.StyleData.PageBgImageData);
        }
    }
}
}
