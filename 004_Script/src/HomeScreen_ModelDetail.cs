/*
 * Builds the detail page for one gallery model: the title, creator, preview image, counters,
 * publish time, a thumbnail strip and an HTML description drawn as separately positioned NGUI
 * labels. OnEnable calls UpdateContents, which reads HomeScreen.Current.CurrentModelDetail,
 * rebuilds the thumbnails, lays out the labels and calls GenerateDescription. GenerateDescription
 * parses the HTML and lets the recursive GenerateContents place one label per text run with
 * running x/y offsets, then AlineContents evens out lines of mixed height. Update polls
 * GalleryItemManager for thumbnails still loading, and a thumbnail click swaps the preview. Text
 * measurement relies on NGUIText's static state, so every UpdateNGUIText call must come right
 * before the CalculatePrintedSize calls that depend on it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Zenject;
using Ionic.Zip;
using UnityEngine.Events;
using HtmlAgilityPack;
using Cysharp.Threading.Tasks;
using System.Globalization;
using Script.Services;
using Script.PriviNex.Analytics;
using Script.Supports;
using Studio.NorveVik.Models.Gallery;

public class HomeScreen_ModelDetail : MonoBehaviour
{
    /// <summary>
    /// Vertical step, in NGUI units, used for every new line in the description; AlineContents
    /// later adds the extra height of lines taller than this.
    /// </summary>
    private readonly int NewLineHeight = 12;

    /// <summary>
    /// Maps each image entry of the current model to its thumbnail component. Update uses it to
    /// find thumbnails still loading, and HandleOnClickThumbnail uses it to move the highlight. It
    /// is cleared and refilled on each UpdateThumbnails call.
    /// </summary>
    Dictionary<ImageWithThumbnail, HomeScreen_ThumbnailTexture> imageWithThumbToThumbnailTextureDic = new Dictionary<ImageWithThumbnail, HomeScreen_ThumbnailTexture>();

    PriviNexLoginDialogService _priviNexLoginDialogService;
    IPriviNexLoginService _priviNexLoginService;
    Ins_FontManager _insFontManager;
    IStudioAnalyticsService _studioAnalyticsService;
    IColorLibrary _colorLibrary;

    public Texture2D DefaultThumbnailTextureForLoading;
    /// <summary>
    /// Set when thumbnails are added or a texture arrives; Update consumes it so the flow is
    /// repositioned at most once per frame.
    /// </summary>
    bool isNeedToResetThumbnailScroll = false;
    public SBButton m_Button_Back;
    public SBButton m_Button_BottomGoBack;
    public SBButton m_Button_Import;
    public SBButton m_Button_Liked;
    public UIFlow m_Flow_Thumbnails;
    public UILabel m_Label_Title;
    public UILabel m_Label_Creator;
    public UILabel m_Label_ModelInfo;
    public UILabel m_Label_PublishDate;
    public UILabel m_Label_ViewCnt;
    public UILabel m_Label_LikesCount;
    public UILabel m_Label_DownloadsCount;
    public GameObject m_Prefab_LabelBold;
    public GameObject m_Prefab_LabelMedium;

    public GameObject m_Prefab_LinkBold;
    public GameObject m_Prefab_LinkMedium;
    public GameObject m_Prefab_ThumbnailTexture;
    public UIScrollView m_ScrollView;
    public UIScrollView m_ScrollView_Thumbnails;
    public UIWidget m_ScrollViewArea;
    public UIPanel m_scrollViewPanel_Thumbnails;
    public UITexture m_Texture_Preview;
    public UIWidget m_Widget_ModelInfoArea;
    public UIWidget m_Widget_ModelDescriptionArea;
    public UIWidget m_Widget_Thumbnails;

    /// <summary>
    /// Zenject method injection; the services are stored for use by the click handlers,
    /// UpdateContents and SetLabel.
    /// </summary>
    [Inject]
    public void Init(Ins_FontManager insFontManager, 
                    PriviNexLoginDialogService priviNexLoginDialogService, 
                    IPriviNexLoginService priviNexLoginService, 
                    IStudioAnalyticsService studioAnalyticsService, 
                    IColorLibrary colorLibrary)
    {
        _insFontManager = insFontManager;
        _priviNexLoginDialogService = priviNexLoginDialogService;
        _priviNexLoginService = priviNexLoginService;
        _studioAnalyticsService = studioAnalyticsService;
        _colorLibrary = colorLibrary;
    }

    void OnClickBack()
    {
        // Switching the HomeScreen mode is the whole back action; both back buttons are wired to
        // this in Start.
        HomeScreen.Current.Mode = HomeScreen.ModeT.Home;
    }
    void OnClickImport()
    {
        // The detail is captured at click time, so the import acts on this model even if the
        // current detail changes before the login step finishes.
        var modelDetail = HomeScreen.Current.CurrentModelDetail;

        // The import is passed as the action to the login dialog service's DoLoggedInAction, with
        // null as its second argument. Forget starts the UniTask without awaiting it.
        _priviNexLoginDialogService.DoLoggedInAction(
            () => HandleImport(modelDetail).Forget(), null);
    }
    async UniTaskVoid HandleImport(UserModelDetail modelDetail)
    {
        // On success the home screen is closed with false and the usage is reported, tagged
        // "Import_Mine" when the logged-in user owns the model and "Import" otherwise.
        if (await GalleryItemManager.Instance.ImportModel(modelDetail))
        {
            HomeScreen.Current.HandleClose(false);
            _studioAnalyticsService.ReportFeatureUsage(
                "InAppGallery",
                modelDetail.IsOwnedBy(_priviNexLoginService.LoggedInUser) ? "Import_Mine" : "Import");
        }
        else
        {
            // Thrown inside a fire-and-forget UniTaskVoid, so the failure surfaces through
            // UniTask's unhandled-exception path rather than to the button handler.
            throw new Exception($"Failed to import model: \nid:{modelDetail.ModelId} \nfilename: {modelDetail.ModelFileName}");
        }
    }

    void OnEnable()
    {
        // Runs on every enable, so reopening the page shows whatever model HomeScreen currently
        // points to.
        UpdateContents();
    }
    void Update()
    {
        //썸네일 이미지 로딩 중
        foreach (var eachPair in imageWithThumbToThumbnailTextureDic)
        {
            // Polling replaces callbacks. A thumbnail leaves the loading state only once
            // GalleryItemManager reports its URL ready, and it is then never checked again until
            // UpdateThumbnails rebuilds the set.
            if (eachPair.Value.IsOnLoading == true && GalleryItemManager.Instance.IsReadyToImage(eachPair.Value.ImageWithThumbnail.Thumbnail.Url))
            {
                eachPair.Value.SetTexture(GalleryItemManager.Instance.GetImageForModelDetail(eachPair.Value.ImageWithThumbnail.Thumbnail.Url));
                eachPair.Value.IsOnLoading = false;
                isNeedToResetThumbnailScroll = true;
            }
        }
        //썸네일 다 로드했으면 스크롤 재설정
        if (isNeedToResetThumbnailScroll == true)
        {
            // The flag is cleared before repositioning so a texture arriving in a later frame can
            // trigger another reset.
            isNeedToResetThumbnailScroll = false;

            // Reposition re-lays the flow for the new texture sizes, and ResetPosition then snaps
            // the thumbnail scroll view back to the start of that layout.
            m_Flow_Thumbnails.Reposition();
            m_ScrollView_Thumbnails.ResetPosition();
        }
    }

    /// <summary>
    /// Called through the onClick event each thumbnail gets in UpdateThumbnails, so the image is
    /// always a key in the dictionary.
    /// </summary>
    void HandleOnClickThumbnail(ImageWithThumbnail imageWithThumbnail)
    {
        //하이라이트 해제
        foreach (var eachPair in imageWithThumbToThumbnailTextureDic)
        {
            // Every highlight is cleared first so only the clicked thumbnail stays highlighted.
            eachPair.Value.SetHighLight(false);
        }
        //해당 선택 하이라이트
        imageWithThumbToThumbnailTextureDic[imageWithThumbnail].SetHighLight(true);

        //이미지 텍스쳐 적용
        m_Texture_Preview.mainTexture = GalleryItemManager.Instance.GetImageForModelDetail(imageWithThumbnail.Image.Url);

        // Keeps the full image's aspect ratio at the preview's fixed width. For example, a
        // 544-wide preview showing a 1024x768 texture gives 544 / 1024 * 768 = 408.
        var newHeight = 1.0f * m_Texture_Preview.width / m_Texture_Preview.mainTexture.width * (m_Texture_Preview.mainTexture.height);
        // The thumbnail strip is given the same height as the preview so the two sit side by side.
        m_Widget_Thumbnails.height = m_Texture_Preview.height = Mathf.FloorToInt(newHeight);

        var oldPos = m_Widget_ModelInfoArea.transform.localPosition;
        // The info block is placed just below the preview. With a 408-high preview its y becomes
        // 154 - 408 = -254.
        m_Widget_ModelInfoArea.transform.localPosition = new Vector3(-16.0f, 154 - m_Texture_Preview.height, 0.0f);
        // Positive when the info block moved down (a taller image), negative when it moved up (a
        // shorter image).
        var moveAmount = oldPos.y - m_Widget_ModelInfoArea.transform.localPosition.y;

        // Modeldescription 아랫 부분이 어색해 보이니, 조정해준다
        if (moveAmount < 0)
        {
            // The description's extent below the scroll content. It is used with the visible
            // area's height to turn the pixel shift into a scroll-bar fraction.
            float modelDescriptionHeigt = m_Widget_ModelDescriptionArea.height - m_Widget_ModelDescriptionArea.transform.localPosition.y;
            // Only runs when the block moved up. The negative shift is divided by the scrollable
            // range and then subtracted, so the bar value grows and the lower content stays in
            // view.
            m_ScrollView.verticalScrollBar.value -= moveAmount / (modelDescriptionHeigt - m_ScrollViewArea.height);
        }
        //썸네일이 스크롤 되기 최소 높이
        if (m_Texture_Preview.height > m_Flow_Thumbnails.height)
        {
            // When the preview is taller than the thumbnail flow, the strip has nothing to scroll,
            // so its bar is pinned to the top.
            m_ScrollView_Thumbnails.verticalScrollBar.value = 0.0f;
        }

        // Bounds must be recalculated after the size changes above before UpdatePosition can clamp
        // the main scroll view correctly.
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdatePosition();

    }

    void UpdateThumbnails(UserModelDetail modelDetail)
    {
        // The old thumbnails are destroyed before the dictionary is cleared, so no stale component
        // stays mapped or subscribed.
        NGUITools.DestroyChildren(m_Flow_Thumbnails.transform);
        imageWithThumbToThumbnailTextureDic.Clear();

        // 데이터를 세팅한다
        foreach (var eachImageWithThumbnail in modelDetail.Images)
        {
            // One thumbnail object per image, added as a child of the flow and given scale one.
            var obj = (GameObject)GameObject.Instantiate(m_Prefab_ThumbnailTexture);
            m_Flow_Thumbnails.AddChild(obj.transform);
            obj.transform.localScale = Vector3.one;

            HomeScreen_ThumbnailTexture hs_thumbnail = obj.GetComponent<HomeScreen_ThumbnailTexture>();
            hs_thumbnail.ImageWithThumbnail = eachImageWithThumbnail;

            //로딩이 되어있는 경우 텍스쳐를 바로 셋팅
            if (GalleryItemManager.Instance.IsReadyToImage(eachImageWithThumbnail.Thumbnail.Url))
            {
                // Already cached: the real thumbnail is shown now and Update will not poll for it.
                hs_thumbnail.SetTexture(GalleryItemManager.Instance.GetImageForModelDetail(eachImageWithThumbnail.Thumbnail.Url));
                hs_thumbnail.IsOnLoading = false;
            }
            //로딩중인 경우 로딩중인 텍스쳐 표시
            else
            {
                // Not ready yet: the placeholder is shown and IsOnLoading lets Update swap in the
                // real texture later.
                hs_thumbnail.SetTexture(DefaultThumbnailTextureForLoading);
                hs_thumbnail.IsOnLoading = true;
            }

            // The dictionary is still empty only for the first image, so exactly that thumbnail
            // starts highlighted, matching the main image UpdateContents shows.
            if (imageWithThumbToThumbnailTextureDic.Count == 0)
            {
                hs_thumbnail.SetHighLight(true);
            }

            // Dictionary.Add throws on a duplicate key, so the same image entry must not appear
            // twice in Images.
            imageWithThumbToThumbnailTextureDic.Add(eachImageWithThumbnail, hs_thumbnail);
            hs_thumbnail.onClick += HandleOnClickThumbnail;
        }

        // Requests one flow reposition and scroll reset on the next Update, after all children
        // have been added.
        isNeedToResetThumbnailScroll = true;
    }

    void UpdateContents()
    {
        // The import button is disabled first so every early return below leaves it disabled.
        m_Button_Import.SetState(SBButtonColor.State.Disabled, false);
        m_Button_Import.enabled = false;

        if (HomeScreen.Current == null) return;

        var detail = HomeScreen.Current.CurrentModelDetail;

        if (detail == null)
        {
            return;
        }

        UpdateThumbnails(detail);

        // Import is allowed for models marked downloadable, or for any model the logged-in user
        // owns.
        if (detail.IsDownloadable || detail.IsOwnedBy(_priviNexLoginService.LoggedInUser)) 
        {
            m_Button_Import.SetState(SBButtonColor.State.Normal, false);
            m_Button_Import.enabled = true;
        }

        m_ScrollView.ResetPosition();

        // The title is measured at a wide width first, so it is not wrapped while its printed size
        // is taken.
        m_Label_Title.width = 544;//일단 NGUI 오류 방지용으로 임시로 넓혀둠
        m_Label_Title.text = detail.ModelFileName;
        m_Label_Creator.text = detail.UserBuilder.User.UserName;
        // Loads the title label's font and settings into NGUIText so the next measurement uses
        // them.
        m_Label_Title.UpdateNGUIText();
        var titleSize = NGUIText.CalculatePrintedSize(m_Label_Title.text);
        // The label is then shrunk to its printed width, rounded up, so the creator name can
        // follow right after it.
        m_Label_Title.width = Mathf.CeilToInt(titleSize.x);
        // The creator label is placed 10 units to the right of the title's end, on the same
        // baseline.
        m_Label_Creator.transform.localPosition = m_Label_Title.transform.localPosition + new Vector3(m_Label_Title.width + 10, 0.0f, 0.0f);

        m_Texture_Preview.mainTexture = GalleryItemManager.Instance.GetImageForModelDetail(detail.MainImage.Url);

        // Same aspect-ratio sizing as in HandleOnClickThumbnail, this time for the model's main
        // image.
        var newHeight = 1.0f * m_Texture_Preview.width / m_Texture_Preview.mainTexture.width * (m_Texture_Preview.mainTexture.height);
        m_Widget_Thumbnails.height = m_Texture_Preview.height = Mathf.FloorToInt(newHeight);

        m_Widget_ModelInfoArea.transform.localPosition = new Vector3(-16.0f, 154 - m_Texture_Preview.height, 0.0f);

        // A missing publish date becomes 0, which routes to the "Uploaded on" branch below.
        long uploadDate = detail.PublishDate == null ? 0 : (long)detail.PublishDate;
        //인앱 갤러리에 업로드 되기 전 날짜
        if (uploadDate == 0 || detail.ModelStatus == (int)UserModelStatus.BuildOnline || detail.ModelStatus == (int)UserModelStatus.BuildOriginalInApp)
        {
            // CreationDate goes through the same millisecond-to-text conversion as the publish
            // date.
            m_Label_PublishDate.text = string.Format("Uploaded on {0}", GenerateDateString(detail.CreationDate));
        }
        else
        {
            // Server tick and publish date are both in milliseconds here. Multiplying by 10000
            // turns them into the 100-nanosecond ticks TimeSpan uses, so 3,600,000 ms becomes one
            // hour.
            TimeSpan diffTimeSpan = TimeSpan.FromTicks((PriviNexManager.Instance.CurrentServerTick - uploadDate) * 10000);
            // A day or more is shown in days, weeks or as a date. For example, 20 days gives weekNumber
            // 2, shown as "2 weeks ago". 40 days gives 5, which is over 4, so the full date is
            // shown.
            if (diffTimeSpan.Days >= 1) //하루가 넘은 경우 날짜 표시
            {
                // Whole weeks, truncated: 10 days gives 1, which is not over 1, so the label reads
                // "Published 10 days ago".
                int weekNumber = diffTimeSpan.Days / 7;

                //네 주 이상마다 날짜 표시
                if (weekNumber > 4)
                {
                    m_Label_PublishDate.text = string.Format("Published on {0}", GenerateDateString(uploadDate));
                }
                //주 단 위 
                else if (weekNumber > 1)
                {
                    m_Label_PublishDate.text = string.Format("Published {0} weeks ago", weekNumber);
                }
                //일 단위
                else
                {
                    m_Label_PublishDate.text = string.Format("Published {0} days ago", diffTimeSpan.Days);
                }
            }
            else if (diffTimeSpan.Hours > 0) //하루 이내 , 시간단위
            {
                // Under a day but at least one hour, for example 90 minutes shows "Published 1
                // hours ago".
                m_Label_PublishDate.text = string.Format("Published {0} hours ago", diffTimeSpan.Hours);
            }
            else //1시간 미만 , 분단위
            {
                // Under an hour only the Minutes component is left, so 59 seconds shows "Published
                // 0 minutes ago".
                m_Label_PublishDate.text = string.Format("Published {0} minutes ago", diffTimeSpan.Minutes);
            }
        }
        m_Label_ViewCnt.text = detail.ViewCount.ToString();
        m_Label_LikesCount.text = detail.LikesCount.ToString();

        var modelBasic = HomeScreen.Current.CurrentModelBasic;
        var currentModeIsModelLiked = modelBasic.IsModelLiked;
        // An already liked model shows the like button in its disabled state, otherwise normal.
        m_Button_Liked.SetState(currentModeIsModelLiked ? SBButtonColor.State.Disabled : SBButtonColor.State.Normal, true);
        m_Label_DownloadsCount.text = detail.DownloadCount.ToString();

        // The three counters are laid out right to left: downloads, then likes 30 units to its
        // left, then views 30 units further left. Each label first gets a 40-wide span so its text
        // can be processed, and is then resized to its measured width.
        m_Label_DownloadsCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_DownloadsCount.rightAnchor.absolute - 40);
        m_Label_DownloadsCount.UpdateAnchors();
        m_Label_DownloadsCount.ProcessText();
        m_Label_DownloadsCount.UpdateNGUIText();
        var textSize = NGUIText.CalculatePrintedSize(m_Label_DownloadsCount.text);
        // The left anchor is set to the right anchor minus the printed width, floored. For
        // example, right -20 and text width 33.4 give floor(-53.4) = -54.
        m_Label_DownloadsCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_DownloadsCount.rightAnchor.absolute - textSize.x);
        m_Label_DownloadsCount.UpdateAnchors();

        m_Label_LikesCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_LikesCount.rightAnchor.absolute - 40);
        m_Label_LikesCount.UpdateAnchors();
        m_Label_LikesCount.ProcessText();
        m_Label_LikesCount.UpdateNGUIText();
        textSize = NGUIText.CalculatePrintedSize(m_Label_LikesCount.text);
        // The likes label's right edge is placed 30 units left of the downloads label's final left
        // edge, so the downloads label must be laid out first.
        m_Label_LikesCount.rightAnchor.absolute = m_Label_DownloadsCount.leftAnchor.absolute - 30;
        m_Label_LikesCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_LikesCount.rightAnchor.absolute - textSize.x);
        m_Label_LikesCount.UpdateAnchors();

        m_Label_ViewCnt.leftAnchor.absolute = Mathf.FloorToInt(m_Label_ViewCnt.rightAnchor.absolute - 40);
        m_Label_ViewCnt.UpdateAnchors();
        m_Label_ViewCnt.ProcessText();
        m_Label_ViewCnt.UpdateNGUIText();
        textSize = NGUIText.CalculatePrintedSize(m_Label_ViewCnt.text);
        // Chained the same way off the likes label, so this block has to stay after the likes
        // block.
        m_Label_ViewCnt.rightAnchor.absolute = m_Label_LikesCount.leftAnchor.absolute - 30;
        m_Label_ViewCnt.leftAnchor.absolute = Mathf.FloorToInt(m_Label_ViewCnt.rightAnchor.absolute - textSize.x);
        m_Label_ViewCnt.UpdateAnchors();

        // Uses NGUI [b] markup so only the three numbers are bold.
        m_Label_ModelInfo.text = string.Format("[b]{0}[/b] Parts, [b]{1}[/b] Lots, [b]{2}[/b] Colors", detail.ItemsCount, detail.LotsCount, detail.ColorsCount);
        // Builds the HTML description last, after the scroll view has been reset.
        GenerateDescription();
    }

    /// <summary>
    /// Takes milliseconds since the Unix epoch and formats them as "Mon D, YYYY, hh:mmAM EST" or
    /// "EDT". It is used for both publish and creation dates.
    /// </summary>
    string GenerateDateString(long udtTick)
    {
        // The milliseconds become .NET ticks here, and the epoch's own tick count is added next so
        // the result counts from 1970 instead of from year 1.
        DateTime dt = new DateTime(udtTick * 10000, DateTimeKind.Utc);
        dt = dt.AddTicks(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks);
        // Convert EST
        dt = dt.AddHours(-5);
        // Convert EDT (올해 3월 두번째주 일요일 ~ 11월 첫주 일요일 기간을 EDT시간으로 적용)
        bool bDST = false;
        // DOW numbers the weekday with Sunday as 0, matching the numbering of the DayOfWeek enum.
        int DOW = 0;
        switch (dt.DayOfWeek)
        {
            case DayOfWeek.Sunday:
                DOW = 0;
                break;
            case DayOfWeek.Monday:
                DOW = 1;
                break;
            case DayOfWeek.Tuesday:
                DOW = 2;
                break;
            case DayOfWeek.Wednesday:
                DOW = 3;
                break;
            case DayOfWeek.Thursday:
                DOW = 4;
                break;
            case DayOfWeek.Friday:
                DOW = 5;
                break;
            case DayOfWeek.Saturday:
                DOW = 6;
                break;
        }
        // Months strictly between March and November are always daylight time, and months outside
        // that range never are. Only March and November need the Sunday check.
        if (dt.Month < 3 || dt.Month > 11)
        {
            bDST = false;
        }
        else if (dt.Month > 3 && dt.Month < 11)
        {
            bDST = true;
        }
        else
        {
            // The day of the month of the Sunday that starts the current week, which is 0 or
            // negative if that Sunday was in the previous month. For example, day 10 with DOW 0
            // gives 10, and day 9 with DOW 6 gives 3.
            int nFirstSunday = (dt.Day - DOW);
            // Month == 3
            if (dt.Month == 3)
            {
                // 두 번째 주 일요일부터 DST
                bDST = (nFirstSunday >= 8);
            }
            // Month == 11
            else
            {
                // 첫 번째 주 일요일 전까지 DST
                bDST = (nFirstSunday <= 0);
            }
        }
        if (bDST)
        {
            // The date-based choice only shifts the clock; it is decided from the day, not the
            // hour.
            dt = dt.AddHours(1);
        }
        string sMonth = "";
        switch (dt.Month)
        {
            case 1: sMonth = "Jan"; break;
            case 2: sMonth = "Feb"; break;
            case 3: sMonth = "Mar"; break;
            case 4: sMonth = "Apr"; break;
            case 5: sMonth = "May"; break;
            case 6: sMonth = "Jun"; break;
            case 7: sMonth = "Jul"; break;
            case 8: sMonth = "Aug"; break;
            case 9: sMonth = "Sep"; break;
            case 10: sMonth = "Oct"; break;
            case 11: sMonth = "Nov"; break;
            case 12: sMonth = "Dec"; break;
        }
        // Hours of 12 or more have 12 subtracted and get "PM", so 13:05 prints as "01:05PM" and
        // 00:20 prints as "00:20AM".
        return string.Format("{0} {1}, {2}, {3:D2}:{4:D2}{5} {6}",
            sMonth,
            dt.Day,
            dt.Year,
            (dt.Hour >= 12) ? dt.Hour - 12 : dt.Hour,
            dt.Minute,
            dt.Hour >= 12 ? "PM" : "AM",
            bDST ? "EDT" : "EST");
    }

    /// <summary>
    /// Recursively walks one HTML node and creates labels in the description area. The x/y offsets
    /// carry the pen position between siblings, and the out values hand it back to the caller.
    /// parentTags lists the enclosing elements, outermost first, and decides the size, boldness,
    /// link state and style of each text run.
    /// </summary>
    void GenerateContents(HtmlAgilityPack.HtmlNode parentNode, int xOffset, int yOffset, out int xOffset_out, out int yOffset_out, List<HtmlNode> parentTags)
    {
        string tagLog = "";
        foreach (var eachTag in parentTags)
        {
            tagLog += eachTag.Name + ",";
        }
        UILabel label = null;
        bool isALink = false;
        string linkUrl = "";

        // The outs are set up front because C# requires them on every path; a node with no
        // children returns the offsets it received.
        xOffset_out = xOffset;
        yOffset_out = yOffset;

        foreach (var childNode in parentNode.ChildNodes)
        {
            label = null;
            if (childNode.HasChildNodes)
            {
                // Each child branch gets its own copy of the tag list, so tags added here never
                // leak to its siblings.
                List<HtmlNode> childParentTags = new List<HtmlNode>();
                if (parentTags != null) childParentTags.AddRange(parentTags);
                //백이너에 새줄을 넣기 위해서 p태그가 들어오면 그냥 개행
                if (childNode.Name == "p")
                {
                    // A <p> starts a new line unless the pen is still at the very start of the
                    // description. The <p> itself is not added to the tag list, so it does not
                    // also trigger the default line break below.
                    if (xOffset != 0 || yOffset != 0)
                    {
                        xOffset = 0;
                        yOffset -= NewLineHeight;
                    }
                }
                else
                {
                    childParentTags.Add(childNode);
                }
                // The child's end position becomes this level's position, so the text that follows
                // continues where the child stopped.
                GenerateContents(childNode, xOffset, yOffset, out xOffset_out, out yOffset_out, childParentTags);
                xOffset = xOffset_out;
                yOffset = yOffset_out;
            }
            else
            {
                switch (childNode.Name)
                {
                    case "#text":
                        int fontSize_tag = 12;
                        bool isBold = false;
                        Dictionary<string, string> styleParamDic = new Dictionary<string, string>();

                        // Every enclosing tag is applied in order, outermost first. Inner tags
                        // therefore override outer font sizes, and inner style values overwrite
                        // outer ones in styleParamDic.
                        foreach (var parentTag in parentTags)
                        {
                            //사이즈 정의
                            switch (parentTag.Name)
                            {
                                case "h1":
                                    // A heading forces a line break and size 16 for its text.
                                    xOffset = 0;
                                    yOffset -= NewLineHeight;
                                    fontSize_tag = 16;
                                    break;
                                case "font":
                                    var attrs = parentTag.GetAttributes();
                                    // continue skips to the next enclosing tag, not the next child
                                    // node.
                                    if (attrs == null) continue;
                                    foreach (var eachAttr in attrs)
                                    {
                                        if (eachAttr.Name == "size")
                                        {
                                            // A size attribute is taken as a literal font size,
                                            // and int.Parse throws on a value that is not an
                                            // integer.
                                            fontSize_tag = int.Parse(eachAttr.Value);
                                        }
                                    }
                                    break;
                                case "b":
                                    isBold = true;
                                    break;
                                case "strong":
                                    isBold = true;
                                    ParseAttribute(parentTag, styleParamDic);
                                    break;
                                case "a":
                                    var attrs_a = parentTag.GetAttributes();
                                    if (attrs_a == null) continue;
                                    foreach (var eachAttr in attrs_a)
                                    {
                                        if (eachAttr.Name == "href")
                                        {
                                            // A link is only recognised when the <a> carries an
                                            // href, and the href text becomes the URL in the NGUI
                                            // [url] markup built by SetLabel.
                                            isALink = true;
                                            //url 설정
                                            linkUrl = eachAttr.Value;
                                        }
                                    }
                                    break;
                                case "span":
                                    ParseAttribute(parentTag, styleParamDic);
                                    break;
                                default:
                                    // Any other enclosing tag, such as div or em, breaks the line
                                    // and resets the size to 12. This happens once per such tag,
                                    // so text inside <div><em> moves down 24.
                                    xOffset = 0;
                                    yOffset -= NewLineHeight;
                                    fontSize_tag = 12;
                                    break;
                            }
                        }
                        //내용이 없으면 넘어감
                        if (string.IsNullOrEmpty(childNode.InnerText.Trim())) continue;

                        // Only the exact value "bold" in a font-weight style turns bolding on; it
                        // never turns off bolding already set by <b> or <strong>.
                        isBold |= (styleParamDic.ContainsKey("font-weight")) ? (styleParamDic["font-weight"] == "bold") : false;

                        string fontSize_param;
                        if (styleParamDic.TryGetValue("font-size", out fontSize_param))
                        {
                            // Numbers are read in these units. For example, "2em" gives
                            // 24, "150%" gives 18, and "14px" gives 14. Other units keep the size
                            // from the tags.
                            if (fontSize_param.EndsWith("em"))
                            {
                                fontSize_tag = (int)(12 * float.Parse(fontSize_param.Substring(0, fontSize_param.IndexOf("em")), CultureInfo.InvariantCulture));
                            }
                            else if (fontSize_param.EndsWith("%"))
                            {
                                fontSize_tag = (int)(12 * (float.Parse(fontSize_param.Substring(0, fontSize_param.IndexOf("%")), CultureInfo.InvariantCulture) / 100.0f));
                            }
                            else if (fontSize_param.EndsWith("px"))
                            {
                                fontSize_tag = (int)float.Parse(fontSize_param.Substring(0, fontSize_param.IndexOf("px")), CultureInfo.InvariantCulture);
                            }
                        }

                        //라벨 생성
                        label = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize_tag);
                        // Loads the new label's font, size and width into NGUIText so the space
                        // and text measurements below match this label.
                        label.UpdateNGUIText();
                        //개행 처리
                        int newLineHeight = Mathf.RoundToInt(NGUIText.CalculatePrintedSize(" ").y);
                        //개행이 필요하다면, 나누기 처리
                        var monitorSize = NGUIText.CalculatePrintedSize(childNode.InnerText, true);
                        //한줄로 출력
                        if (newLineHeight == Mathf.RoundToInt(monitorSize.y))
                        {
                            SetLabel(label, childNode.InnerText, isALink, linkUrl, styleParamDic);
                            label.width = Mathf.CeilToInt(monitorSize.x);
                            label.height = Mathf.CeilToInt(monitorSize.y);
                            label.ProcessText();
                            // Single-line text advances the pen by its width, so the next inline
                            // run starts right after it.
                            xOffset += label.width;
                        }
                        //개행 필요하다면
                        else
                        {
                            // Multi-line text is split into up to three labels: the rest of the
                            // current line, a full-width middle block, and a last line that the
                            // following text can continue from.
                            var texts = childNode.InnerText.Split(' ');
                            string firstText = null;
                            //첫 줄에 대해서 처리
                            for (int i = 0; i < texts.Length; ++i)
                            {
                                string tmp;
                                if (firstText != null)
                                {
                                    tmp = firstText + " " + texts[i];
                                }
                                else
                                {
                                    tmp = texts[i];
                                }
                                var tmpSize = NGUIText.CalculatePrintedSize(tmp);
                                //첫줄 체크용 newLineHeight 가 0일 수 있음, 0일 때는 체크 X
                                if (Mathf.RoundToInt(tmpSize.y) != 0 && newLineHeight != Mathf.RoundToInt(tmpSize.y))
                                {
                                    break;
                                }
                                else
                                {
                                    firstText = tmp;
                                }
                            }
                            if (firstText != null)
                            {
                                monitorSize = NGUIText.CalculatePrintedSize(firstText);

                                SetLabel(label, firstText, isALink, linkUrl, styleParamDic);
                                label.width = Mathf.CeilToInt(monitorSize.x);
                                label.height = Mathf.CeilToInt(monitorSize.y);
                                label.ProcessText();
                            }
                            else
                            {
                                label.text = "";
                            }

                            xOffset = 0;
                            yOffset -= NewLineHeight;

                            // The +1 skips the space that joined the first line to the rest. When
                            // no word fit on the first line, the whole text carries over.
                            var lastText = childNode.InnerText.Substring(firstText != null ? firstText.Length + 1 : 0);
                            label = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize_tag);
                            label.UpdateNGUIText();

                            monitorSize = NGUIText.CalculatePrintedSize(lastText, true);
                            int firstTextHeight = Mathf.RoundToInt(monitorSize.y);
                            // Runs only when the remainder still wraps. Words are collected while
                            // the height stays below the remainder's full height, which leaves
                            // everything except its last line.
                            if (newLineHeight < firstTextHeight)
                            {
                                string newLineText = null;

                                texts = lastText.Split(' ');
                                //첫 줄에 대해서 처리
                                for (int i = 0; i < texts.Length; ++i)
                                {
                                    string tmp;
                                    if (newLineText != null)
                                    {
                                        tmp = newLineText + " " + texts[i];
                                    }
                                    else
                                    {
                                        tmp = texts[i];
                                    }
                                    var tmpSize = NGUIText.CalculatePrintedSize(tmp, true);
                                    if (firstTextHeight <= Mathf.RoundToInt(tmpSize.y))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        newLineText = tmp;
                                    }
                                }

                                SetLabel(label, newLineText, isALink, linkUrl, styleParamDic);
                                monitorSize = NGUIText.CalculatePrintedSize(newLineText, true);
                                // The middle block spans the whole area width from the line start,
                                // so it wraps on its own. Its extra height is added by
                                // AlineContents, since only one NewLineHeight is stepped here.
                                label.width = m_Widget_ModelDescriptionArea.width - xOffset;
                                label.height = Mathf.CeilToInt(monitorSize.y);
                                label.ProcessText();
                                if (newLineText != null)
                                {
                                    // Removes the middle block and the space after it, which
                                    // leaves only the final line.
                                    lastText = lastText.Substring(newLineText.Length + 1);
                                }
                                else
                                {
                                    lastText = "";
                                }
                                xOffset = 0;
                                yOffset -= NewLineHeight;

                                label = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize_tag);
                                label.UpdateNGUIText();
                            }

                            monitorSize = NGUIText.CalculatePrintedSize(lastText);

                            SetLabel(label, lastText, isALink, linkUrl, styleParamDic);
                            label.width = Mathf.CeilToInt(monitorSize.x);
                            label.height = Mathf.CeilToInt(monitorSize.y);
                            label.ProcessText();
                            // The last line leaves the pen at its end, so a following inline
                            // element continues on the same line.
                            xOffset += label.width;
                        }
                        break;
                    case "br":
                        // <br> only moves the pen to the start of the next line.
                        yOffset -= NewLineHeight;
                        xOffset = 0;
                        break;
                    // Other leaf nodes, such as comments or empty elements without text, produce
                    // nothing.
                    default:
                        break;
                }

            }
        }
        xOffset_out = xOffset;
        yOffset_out = yOffset;
    }

    /// <summary>
    /// Splits a style attribute into name/value pairs, for example "color: red; font-size: 14px"
    /// gives "color"→"red" and "font-size"→"14px". Later entries overwrite earlier ones with the
    /// same name.
    /// </summary>
    void ParseAttribute(HtmlNode tag, Dictionary<string, string> styleParamDic)
    {
        var attributes = tag.GetAttributes();

        if (attributes != null)
        {
            foreach (var eachAttr in attributes)
            {
                if (eachAttr.Name == "style")
                {
                    var eachAttrValue_split = eachAttr.Value.Split(';');
                    foreach (var eachStyle in eachAttrValue_split)
                    {
                        // Only the text between the first and second colon is kept as the value,
                        // and entries without a colon are skipped.
                        var styleSplit = eachStyle.Split(':');
                        if (styleSplit.Length > 1)
                        {
                            styleParamDic[styleSplit[0].Trim()] = styleSplit[1].Trim();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the label text, wrapping it in NGUI [url] markup with the hyperlink colour when it is a
    /// link. Then at most one style is applied, in this order of priority: color, font-style,
    /// font-family.
    /// </summary>
    void SetLabel(UILabel label, string contents, bool isALink, string urlOfALink, Dictionary<string, string> styleParamDic)
    {
        //Link에 대해서 표기
        if (isALink)
        {
            label.text = string.Format("[url={0}]{1}[/url]", urlOfALink, contents);
            label.color = _colorLibrary.HyperLink;
        }
        else
        {
            label.text = contents;
        }

        //color , font 등 조정
        string result_strValue;
        if (styleParamDic.TryGetValue("color", out result_strValue))
        {
            Color convColor;
            if (result_strValue.ToLower().StartsWith("rgb("))
            {
                // Takes the text between "rgb(" and ")". For example, "rgb(255, 0, 128)" gives the
                // parts "255", " 0" and " 128". int.Parse accepts their surrounding spaces, and
                // the colour becomes (1, 0, about 0.502).
                result_strValue = result_strValue.Substring(4, result_strValue.IndexOf(')') - 4);
                var strs = result_strValue.Split(',');
                convColor = new Color(int.Parse(strs[0]) / 255.0f,
                    int.Parse(strs[1]) / 255.0f,
                    int.Parse(strs[2]) / 255.0f);
            }
            else
            {
                // Other values, such as "#ff0000" or a named colour, go through Unity's HTML
                // colour parser.
                ColorUtility.TryParseHtmlString(result_strValue, out convColor);
            }
            // A style colour replaces the hyperlink colour set above, so a styled link shows in
            // its style colour.
            label.color = convColor;
        }
        else if (styleParamDic.TryGetValue("font-style", out result_strValue))
        {
            if (result_strValue.Contains("italic"))
            {
                // Italic text is shown with NGUI's [u] underline markup around the whole label
                // text, including any [url] wrapper.
                label.text = string.Format("[u]{0}[/u]", label.text);
            }
        }
        else if (styleParamDic.TryGetValue("font-family", out result_strValue))
        {
            // The font manager swaps the label's font to the named family and keeps its current
            // style and size.
            _insFontManager.ChangeFontForLabel(label, result_strValue, label.fontStyle, label.fontSize); 
        }
        else //내용 미 지원
        {
            styleParamDic.TryGetValue("line-height", out result_strValue);
        }
    }

    /// <summary>
    /// Chooses one of four prefabs by link and bold, places the label at the pen position in the
    /// description area, and sizes it to the remaining width with the font size as its height.
    /// </summary>
    UILabel InstantiateLable(bool isALink, bool isBold, int xOffset, int yOffset, int fontSize)
    {
        GameObject labelObj = null;
        if (isALink == false)
        {
            if (isBold)
            {
                labelObj = GameObject.Instantiate(m_Prefab_LabelBold) as GameObject;
            }
            else
            {
                labelObj = GameObject.Instantiate(m_Prefab_LabelMedium) as GameObject;
            }
        }
        else
        {
            if (isBold)
            {
                labelObj = GameObject.Instantiate(m_Prefab_LinkBold) as GameObject;
            }
            else
            {
                labelObj = GameObject.Instantiate(m_Prefab_LinkMedium) as GameObject;
            }
        }
        var label = labelObj.GetComponent<UILabel>();
        labelObj.transform.SetParent(m_Widget_ModelDescriptionArea.transform);
        labelObj.transform.localScale = Vector3.one;
        labelObj.transform.localPosition = new Vector3(xOffset, yOffset, 0.0f);
        label.width = m_Widget_ModelDescriptionArea.width - xOffset;
        label.height = fontSize;
        // A single space is set as placeholder text so the label has content before the real text
        // is measured and assigned.
        label.text = " ";
        label.fontSize = fontSize;
        return label;
    }

    /// <summary>
    /// Groups description labels into lines by equal y, in child order. Each label is moved down so
    /// it shares a baseline with the tallest on its line, and every later line is also moved down
    /// by how much earlier lines exceeded NewLineHeight. For example, a 16-high label on a 12-unit
    /// line moves later lines down by a further 4. Returns the total extra shift, which is positive
    /// when lines are taller than NewLineHeight.
    /// </summary>
    int AlineContents()
    {
        // Labels made for the same line share the exact yOffset passed to InstantiateLable, so
        // exact float equality is enough to group them.
        float currentY = 0.0f;
        var line = new List<Transform>();
        int alinedYOffset = 0;

        for (int i = 0; i < m_Widget_ModelDescriptionArea.transform.childCount; ++i)
        {
            var child = m_Widget_ModelDescriptionArea.transform.GetChild(i);
            if (i == 0)
            {
                currentY = child.localPosition.y;
            }
            else
            {
                // A change in y means the previous line is complete, and it is aligned before the
                // current child starts a new one.
                if (currentY != child.localPosition.y)
                {
                    int max = 0;
                    foreach (var eachLine in line)
                    {
                        var widget = eachLine.GetComponent<UIWidget>();
                        if (widget.height > max)
                            max = widget.height;
                    }
                    foreach (var eachLine in line)
                    {
                        var widget = eachLine.GetComponent<UIWidget>();
                        widget.transform.localPosition = new Vector3(
                            widget.transform.localPosition.x,
                            widget.transform.localPosition.y - (max - widget.height) - alinedYOffset,
                            widget.transform.localPosition.z);
                    }
                    // A line of exactly NewLineHeight adds nothing, and a 16-high line adds 4 for
                    // all later lines.
                    alinedYOffset += (max - NewLineHeight);
                    line.Clear();
                    currentY = child.localPosition.y;
                }
            }

            line.Add(child);
        }
        // The last line has no following y change to close it, so it is aligned here.
        if (line.Count > 0)
        {
            int max = 0;
            foreach (var eachLine in line)
            {
                var widget = eachLine.GetComponent<UIWidget>();
                if (widget.height > max)
                    max = widget.height;
            }
            foreach (var eachLine in line)
            {
                var widget = eachLine.GetComponent<UIWidget>();
                widget.transform.localPosition = new Vector3(
                    widget.transform.localPosition.x,
                    widget.transform.localPosition.y - (max - widget.height) - alinedYOffset,
                    widget.transform.localPosition.z);
            }
            alinedYOffset += (max - NewLineHeight);
            line.Clear();
        }

        return alinedYOffset;
    }

    void GenerateDescription()
    {
        // Removes the labels of the previous model before new ones are created.
        NGUITools.DestroyChildren(m_Widget_ModelDescriptionArea.transform);

        UserModelDetail modelDetail = HomeScreen.Current.CurrentModelDetail;
        // Without any content entry the old labels are gone and the area height is left as it was.
        if (modelDetail.UserModelContents.Length == 0) return;
        string desc = modelDetail.UserModelContents[0].Description;
        // Entities are decoded before parsing, so markup stored escaped, such as &lt;b&gt;, is
        // parsed as real tags.
        desc = System.Net.WebUtility.HtmlDecode(desc);
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml(desc);
        int x, y;
        // Starts at the area's top-left with an empty tag list. The returned y is the pen's final
        // vertical position, which is 0 or below.
        GenerateContents(doc.DocumentNode, 0, 0, out x, out y, new List<HtmlNode>());
        int alinedYOffset = AlineContents();

        y -= alinedYOffset;
        // The aligned extra height is added to the final pen depth. For example, an end y of -36
        // and an extra shift of 4 give a height of 40.
        m_Widget_ModelDescriptionArea.height = -y;
    }

    void Start()
    {
        // Buttons are wired in Start, which runs once, so the handlers are not added again on
        // later enables.
        EventDelegate.Add(m_Button_Back.onClick, OnClickBack);
        EventDelegate.Add(m_Button_BottomGoBack.onClick, OnClickBack);
        EventDelegate.Add(m_Button_Import.onClick, OnClickImport);

        // Start runs after the first OnEnable, so this rebuilds the description that
        // UpdateContents has just created.
        GenerateDescription();
    }
}
