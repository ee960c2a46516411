/*
 * Shows a preview for a set number and sequence: the image, name, description and a part summary,
 * or a prompt or loading message. UpdatePreview joins the two numbers into a set name and starts
 * an async load. The load asks the injected affiliate API for the set's subsets, counts parts and
 * minifigs, and downloads the preview image into shared fields. After each await the requested
 * name is compared with the latest _setName, so an older, slower request is dropped once a newer
 * name has been typed. The token source created in Start is cancelled in OnDestroy to stop any
 * waiting download.
 */
using System;
using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.NorveVik;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;
using UnityEngine;
using Zenject;

public class SetImport_PreviewArea : MonoBehaviour
{
    private CancellationTokenSource _cancellationTokenSource;

    [SerializeField]
    private Color _defaultColor;

    /// <summary>
    /// Size of the texture widget as laid out in the prefab; every loaded image is fitted into this
    /// box.
    /// </summary>
    private Vector3Int _defaultPreviewSize;

    [SerializeField]
    private Texture2D _defaultTexture;

    /// <summary>
    /// Set at the end of GetSetInfoAsync; the image is shown only when both this and _isSuccess are
    /// true.
    /// </summary>
    private bool _isCompletedObtainImage;

    private bool _isSuccess;
    private byte[] _loadedImgByte;

    [SerializeField]
    private Texture2D _loadingTexture;

    [SerializeField]
    private UITexture _previewTexture;

    private string _setDescription;

    private string _setName;

    private string _setPartInfo;

    [SerializeField]
    private UILabel messageLabel;

    [SerializeField]
    private UILabel setNameLabel;

    [SerializeField]
    private UILabel setDescriptionLabel;

    [SerializeField]
    private UILabel setInfoLabel;


    private IAffiliateAPI _affiliateAPI;


    // Start is called before the first frame update
    private void Start()
    {
        // Must run before any image is fitted, because UpdateTexture scales against this size;
        // only x and y are used.
        _defaultPreviewSize
            = new Vector3Int(_previewTexture.width, _previewTexture.height);

        _cancellationTokenSource = new CancellationTokenSource();
    }

    public void UpdatePreview(string setNo, string seqNo)
    {
        if (SetImportWindow.Current != null)
        {
            SetImportWindow.Current.showWarningMsg(false);
        }

        // If either field is empty there is no set name, which shows the default texture and
        // prompt. Otherwise, for example, 10270 and 1 give 10270-1.
        if (string.IsNullOrEmpty(setNo) || string.IsNullOrEmpty(seqNo))
        {
            _setName = null;
        }
        else
        {
            _setName = setNo + "-" + seqNo;
        }

        // Each call starts its own load without awaiting it; older loads stop themselves once
        // _setName no longer matches.
        UpdatePreviewAsync(_cancellationTokenSource).Forget();
    }

    private async UniTaskVoid UpdatePreviewAsync(CancellationTokenSource cancellationTokenSource)
    {
        // Yields once so the work starts on a later player-loop step instead of inside the caller.
        await UniTask.Yield();

        _loadedImgByte = null;

        _isCompletedObtainImage = false;

        _isSuccess = false;

        if (string.IsNullOrEmpty(_setName))
        {
            UpdateTexture(_defaultTexture);
            return;
        }

        UpdateTexture(_loadingTexture);

        await UniTask.Yield();

        // Captures the name this request is for, so the check after the fetch can tell whether a
        // newer request replaced it.
        string currentSetName = _setName;

        //Get Set Information and Image
        await GetSetInfoAsync(currentSetName, _cancellationTokenSource);

        //set name not equals for request set then do nothing
        if (_setName != currentSetName)
        {
            return;
        }

        if (cancellationTokenSource.IsCancellationRequested)
        {
            return;
        }

        // The downloaded image is shown only when the fetch finished and succeeded; any other
        // finished outcome shows the default texture and the window's warning.
        if (_isCompletedObtainImage)
        {
            if (_loadedImgByte != null && _isSuccess)
            {
                // LoadImage replaces the 2x2 starting size with the decoded image's own size.
                var tex = new Texture2D(2, 2);
                tex.LoadImage(_loadedImgByte);

                UpdateTexture(tex);

                // Releases the bytes once they have been decoded into the texture.
                _loadedImgByte = null;
            }
            else
            {
                UpdateTexture(_defaultTexture);

                //oh no.. show error msg..
                if (SetImportWindow.Current != null)
                {
                    SetImportWindow.Current.showWarningMsg(true);
                }
            }
        }
    }

    /// <summary>
    /// Requests a single SET item by name and keeps the results only if that name is still current
    /// after each await.
    /// </summary>
    private async UniTask GetSetInfoAsync(string setName, CancellationTokenSource cancellationTokenSource)
    {
        var setInfos = await _affiliateAPI.GetSubsetInfoAsync(new[]
        {
            new ItemRequest
            {
                ItemNumber = setName, Type = BLItemType.SET
            }
        });

        if (setName != _setName)
        {
            return;
        }

        //response is not null or empty and parts are not empty (also need 'SetParts' value from parameters)
        if ((setInfos != null && setInfos.Length > 0))
        {
            //parts in subsets is not empty
            if (setInfos[0].Parts != null && setInfos[0].Parts.Length > 0)
            {
                _setDescription = setInfos[0].Name;
                var minifigQuantity = 0;
                var setPartsQuantity = 0;
                // Sums quantities across all subset entries. Entries whose item type matches
                // MINIFIG, ignoring case, count as minifigs and all others as parts. For example,
                // entries of 4 bricks, 2 plates and 1 minifig give 6 parts and 1 minifig.
                foreach (var subset in setInfos[0].Parts)
                {
                    foreach (var subsetItem in subset.Entries)
                    {
                        if (subsetItem.Item.Type.ToLower().Equals(BLItemType.MINIFIG.ToString().ToLower()))
                        {
                            minifigQuantity += subsetItem.Quantity;
                        }
                        else
                        {
                            setPartsQuantity += subsetItem.Quantity;
                        }
                    }
                }

                // Produces text such as "6 Parts, 1 Minifigs, " followed by the release year.
                _setPartInfo = setPartsQuantity +" Parts, "+ minifigQuantity +" Minifigs, "+ setInfos[0].ReleaseYear;
                
                var loadedBytes = await DownloadPreviewImageInBytesAsync(setInfos[0].PreviewImage, cancellationTokenSource);
                if (setName != _setName)
                {
                    return;
                }

                _loadedImgByte = loadedBytes;
                // Success is marked even if the download returned null bytes, which is why the
                // caller also checks the bytes for null.
                _isSuccess = true;
            }
            else
            {
                _loadedImgByte = null;
            }
        }
        else
        {
            _loadedImgByte = null;
        }

        // Set on every path that reaches the end, including a set that was not found or has no
        // parts.
        _isCompletedObtainImage = true;
    }

    private void UpdatePreviewArea(int width, int height)
    {
        _previewTexture.width = width;
        _previewTexture.height = height;
        _previewTexture.UpdateAnchors();
    }

    /// <summary>
    /// Chooses the layout by comparing the texture with the two reference textures; any other
    /// texture is treated as a loaded preview.
    /// </summary>
    private void UpdateTexture(Texture2D texture)
    {
        if (texture == _defaultTexture)
        {
            UpdatePreviewArea(_defaultPreviewSize.x, _defaultPreviewSize.y);
            _previewTexture.color = _defaultColor;
            messageLabel.text = "Enter a vaild set number";
            messageLabel.gameObject.SetActive(true);
            setNameLabel.gameObject.SetActive(false);
            setInfoLabel.gameObject.SetActive(false);
            setDescriptionLabel.gameObject.SetActive(false);
        }
        else if (texture == _loadingTexture)
        {
            UpdatePreviewArea(_defaultPreviewSize.x, _defaultPreviewSize.y);
            _previewTexture.color = Color.white;
            messageLabel.text = "Loading set info...";
            messageLabel.gameObject.SetActive(true);
            setNameLabel.gameObject.SetActive(false);
            setInfoLabel.gameObject.SetActive(false);
        }
        else
        {
            var prevWidth = _defaultPreviewSize.x;
            var prevHeight = _defaultPreviewSize.y;

            // Fits the image inside the default box while keeping its aspect ratio. With a 200x150
            // box, a 400x200 image is relatively wider (2 > 1.33), so its height becomes 150*...
            // wait: height becomes 200*200/400 = 100. A 100x200 image instead gets width
            // 100*150/200 = 75.
            if (1f * texture.width / texture.height > 1f * _defaultPreviewSize.x / _defaultPreviewSize.y)
            {
                prevHeight = (int)(1f * texture.height * _defaultPreviewSize.x / texture.width);
            }
            else
            {
                prevWidth = (int)(1f * texture.width * _defaultPreviewSize.y / texture.height);
            }

            UpdatePreviewArea(prevWidth, prevHeight);

            setNameLabel.text = _setName;
            
            // Set Description
            setDescriptionLabel.text = _setDescription;
            
            //Set Minifigure extra data
            setInfoLabel.text = _setPartInfo;
            
            messageLabel.gameObject.SetActive(false);
            setNameLabel.gameObject.SetActive(true);
            setInfoLabel.gameObject.SetActive(true);
            setDescriptionLabel.gameObject.SetActive(true);

            _previewTexture.color = Color.white;
        }

        // An error from assigning the texture is logged instead of thrown, so the label changes
        // above still stand.
        try
        {
            _previewTexture.mainTexture = texture;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private async UniTask<byte[]> DownloadPreviewImageInBytesAsync(string previewURL, CancellationTokenSource cancellationTokenSource)
    {
        // The preview address has no scheme, so "https:" is prefixed; an address starting with //
        // becomes a full https address.
        var downloadPath = $"https:{previewURL}";

        var client = new WebClient();

        try
        {
            client.DownloadDataAsync(new Uri(downloadPath));

            var isDownloadCompleted = false;
            byte[] imageData = null;
            client.DownloadDataCompleted += (sender, e) =>
            {
                isDownloadCompleted = true;
                imageData = e.Result;
            };

            // Polls once per frame until the completion handler runs or the token is cancelled; on
            // cancellation imageData is still null and null is returned.
            while (!isDownloadCompleted && !cancellationTokenSource.IsCancellationRequested)
            {
                await UniTask.Yield();
            }

            return imageData;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return null;
    }

    private void OnDestroy()
    {
        // Cancelling ends any download wait loop; the source is disposed afterwards.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Zenject calls this to supply the API client, which GetSetInfoAsync needs before any preview
    /// is requested.
    /// </summary>
    [Inject]
    public void Init(IAffiliateAPI affiliateAPI)
    {
        this._affiliateAPI = affiliateAPI;
    }
}
