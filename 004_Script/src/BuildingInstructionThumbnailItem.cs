using Cysharp.Threading.Tasks;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 레고 가상 조립 선반에서 사용할 썸네일 이미지(제품별 조립서) 아이템
/// </summary>
public class BuildingInstructionThumbnailItem : MonoBehaviour
{
  [SerializeField]
  private UILabel _uiLabel_SeqNo;

  /// <summary>
  /// 호버일때만 보여지는 하이라이트 아이템
  /// </summary>
  [SerializeField]
  private GameObject _hoverItemGameObject;

  [SerializeField]
  private UITexture _uiTexture;

  /// <summary>
  /// 캐시해놨던 텍스처
  /// </summary>
  private Texture2D _cachedTexture2D;

  public string ThumbnailImageURL { get; private set; }

  public string BuildingInstructionURL { get; private set; }

  public string SeqNoText
  {
    get => _uiLabel_SeqNo.text;
    private set => _uiLabel_SeqNo.text = value;
  }

  /// <param name="sequenceNumberText">셀 인덱스에 해당하는 텍스트</param>
  public void Initialize(string sequenceNumberText, string thumbnailImageURL, string buildingInstructionURL)
  {
    SeqNoText = sequenceNumberText;
    ThumbnailImageURL = thumbnailImageURL;
    BuildingInstructionURL = buildingInstructionURL;
  }

  /// <summary>
  /// 외부 브라우저 창으로 열린다
  /// </summary>
  public void OnClick()
  {
    Application.OpenURL(BuildingInstructionURL);
  }

  /// <summary>
  /// 커서 호버했을때 하이라이트 표시
  /// </summary>
  public void OnHover(bool isHover)
  {
    _hoverItemGameObject?.SetActive(isHover);
  }

  /// <summary>
  /// 서버에서 이미지를 받아와서 텍스처를 던저줌
  /// </summary>
  public async UniTaskVoid UpdateThumbnailImage()
  {
    await Task.Yield();

    // Skips the work when the item was destroyed during the yield or has no image URL.
    if (IsDestroyed || string.IsNullOrEmpty(ThumbnailImageURL))
      return;

    var scheme = ThumbnailImageURL;
    var client = new WebClient();

    try
    {
      // The image is downloaded without blocking the calling thread.
      byte[] data = await client.DownloadDataTaskAsync(scheme);
      if (IsDestroyed)
        return;
      // The previous texture is released only once new data has arrived, so a failed download
      // keeps the old image.
      DestroyCachedTexture2D();

      // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
      _cachedTexture2D = new Texture2D(2, 2);
      _cachedTexture2D.LoadImage(data);

      _uiTexture.mainTexture = _cachedTexture2D;
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }

  private void DestroyCachedTexture2D()
  {
    if (_cachedTexture2D != null)
      Destroy(_cachedTexture2D);
  }

  /// <summary>
  /// The flag lets a pending UpdateThumbnailImage stop after its yield instead of touching
  /// destroyed objects.
  /// </summary>
  private void OnDestroy()
  {
    IsDestroyed = true;

    DestroyCachedTexture2D();
  }

  private bool IsDestroyed { get; set; }
}
