/*
 * Caches gallery model lists by page number and images by URL, in memory and on disk under a
 * configured root, and fills both from two background loops. Callers poll IsReadyToGetModelList,
 * IsReadyToImage or IsReadyToGetMyStudioModelList. A false result records the request as a pending
 * page number, a queued URL or a waiting flag. The loops started by Initialize check that the
 * server is online, call GalleryAPI and store the results, so a later poll returns true and
 * GetModelList, GetImage or MyStudioModelList can be read. Zenject calls Init before Initialize,
 * which builds the paths and starts the loops. Dispose sets the flag that ends both loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Common.Path;
using Script.Services;
using UnityEngine;

using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Script.Preference;
using Cysharp.Threading.Tasks;
using Zenject;

public class GalleryItemManager : System.IDisposable, IInitializable, IValidatable
{
    /// <summary>
    /// Prefix for the exception Validate throws when the path asset was not injected.
    /// </summary>
    private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";
    /// <summary>
    /// Page size sent with every page request the background loop makes.
    /// </summary>
    public const int DefaultPageSize = 50;
    /// <summary>
    /// Lock around the page dictionary, the pending page set and MyStudioModelList; syncRoot_image
    /// guards the image URL queue.
    /// </summary>
    private static readonly object syncRoot_modelList = new object();
    private static readonly object syncRoot_image = new object();
    private readonly DynamicPathBase _cachedGalleryPath;
    private APICallSurgeGuard _apiCallSurgeGuard;
    private IPriviNexLoginService _priviNexLoginService;
    private String _cachedGalleryItemDirectory;
    /// <summary>
    /// These last-used query values are compared on every IsReadyToGetModelList call, and the
    /// background loop reuses them to build its request.
    /// </summary>
    private SortOrder _lastSortOrder = SortOrder.Descending;
    private SortType _lastSortType = SortType.MostRecent;
    private GalleryAPI _galleryAPI;
    private string _lastTextFilter = "";
    private CategoryFilter _lastCategoryFilter;

    /// <summary>
    /// Publish status used for the last my-studio list; when the preference changes, the list is
    /// discarded.
    /// </summary>
    private PublishStatus _lastMyStudioPublishStatus;
    private PublishedFilter _lastPublishedFilter;
    private int _lastUserId;
    private VisibilityFilter _lastVisibilityFilter;
    private IHomeScreenGalleryPreferences _homeScreenGalleryPreferences;
    private LazyInject<IStudioServerStatusAPI> _studioServerStatusAPI;
    /// <summary>
    /// URLs waiting for download; the image loop dequeues one per pass, and IsReadyToImage never
    /// enqueues a URL twice.
    /// </summary>
    private Queue<string> _requestWaitingImageURLQueue = new Queue<string>();
    /// <summary>
    /// Page numbers requested but not yet loaded; the model loop fetches them together in one
    /// batch.
    /// </summary>
    private HashSet<int> _requestWaitingPageNumSet = new HashSet<int>();

    private String directoryForCachedImage;

    private String directoryForCachedIo;


    private String filePathForCachedDefaultModelList;
    /// <summary>
    /// Set by Refresh and cleared at the start of each page pass; if it is set again while a
    /// request is awaited, that request's results are dropped.
    /// </summary>
    private bool isNeedToAbortPrevRequest = false;

    /// <summary>
    /// True while the my-studio list still has to be fetched; the loop clears it only after a fetch
    /// completes.
    /// </summary>
    private bool isWaitingMyStudioModelList = false;
    private bool mIsTerminated;

    /// <summary>
    /// Raw bytes and decoded textures are both keyed by URL; a texture is built from the bytes on
    /// first use and then reused.
    /// </summary>
    private Dictionary<String, byte[]> _urlToImageDic = new Dictionary<string, byte[]>();
    private Dictionary<String, Texture2D> _urlToTexture = new Dictionary<string, Texture2D>();

    /// <summary>
    /// A null value marks a page whose fetch failed; it still counts as loaded.
    /// </summary>
    private Dictionary<int, UserModelList> pageNumToModelListDic = new Dictionary<int, UserModelList>();

    private GalleryItemManager(
        DynamicPathBase cachedGalleryPath,
        IHomeScreenGalleryPreferences homeScreenGalleryPreferences)
    {
        _cachedGalleryPath = cachedGalleryPath;
        _homeScreenGalleryPreferences = homeScreenGalleryPreferences;
    }

    /// <summary>
    /// Assigned at the end of Initialize, so it is null before that.
    /// </summary>
    public static GalleryItemManager Instance { get; private set; }

    public UserModelList MyStudioModelList { get; private set; }

    public bool HasNetworkProblem { get; internal set; }


    /// <summary>
    /// Reuses a cached .io file when one exists and otherwise downloads it; for model 42 the path
    /// is directoryForCachedIo + "42/42.io". DownloadCount grows locally only after a fresh
    /// download succeeds.
    /// </summary>
    public async UniTask<bool> ImportModel(UserModelDetail modelDetail)
    {
        var modelId = modelDetail.ModelId;
        var temporaryModelFilePath = modelDetail.ModelName;


        // Each invalid file-name character becomes one underscore, so "a/b" becomes "a_b" and two
        // invalid characters in a row give "__".
        temporaryModelFilePath = string.Join("_", temporaryModelFilePath.Split(Path.GetInvalidFileNameChars()));

        try
        {
            var pathToCachedIOFile =
                $"{directoryForCachedIo}{modelId}{Path.DirectorySeparatorChar}{modelId}.io";

            if (!File.Exists(pathToCachedIOFile))
            {
                if (!await _galleryAPI.DownloadIOFileAsync(modelId, pathToCachedIOFile, null))
                {
                    return false;
                }

                modelDetail.DownloadCount += 1;
            }

            Debug.Log(pathToCachedIOFile + ": " + temporaryModelFilePath);
            // Opens the cached file in the editor and passes the sanitized model name with it.
            BelleMex.Instance.openModelByPath(pathToCachedIOFile, true, temporaryModelFilePath, false);
            return true;
        }
        catch (Exception e)
        {
            // Any exception, including one from the download, is logged and reported as false.
            Debug.LogError(e);
            return false;
        }
    }

    /// <summary>
    /// Returns null both for a page that has not loaded and for a page whose fetch failed.
    /// </summary>
    public UserModelList GetModelList(int nPage)
    {
        pageNumToModelListDic.TryGetValue(nPage, out var value);
        return value;
    }

    /// <summary>
    /// Callers must first check IsReadyToImage; if no bytes are stored for the URL, the dictionary
    /// indexer throws.
    /// </summary>
    public Texture2D GetImage(String url)
    {
        if (!_urlToTexture.TryGetValue(url, out var texture))
        {
            // Starts as a 1x1 texture; LoadImage resizes it to the decoded image.
            texture = new Texture2D(1, 1);
            texture.LoadImage(_urlToImageDic[url]);

            _urlToTexture[url] = texture;
        }

        return texture;
    }

    /// <summary>
    /// Normal GetImage method can be used only if you are sure that image data for the url is already downloaded.
    /// If not, you'll have to request image download and use the data when it's available, which can result in
    /// etheric display of the image and all the complications orginated from that.
    /// GetImageForModelDetail handles the case of image not being downloaded by issuing a synchronous http request.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public Texture2D GetImageForModelDetail(String url)
    {
        if (_urlToTexture.TryGetValue(url, out var texture))
        {
            return texture;
        }

        // The disk cache is tried first, and the network only when no cached file exists.
        var imgInBytes = LoadCachedImage(url);

        if (imgInBytes == null)
        {
            imgInBytes = DownloadData(url);
            if (imgInBytes == null)
            {
                // A failed download returns a blank texture that is not cached, so the next call
                // tries again.
                return new Texture2D(1, 1);
            }
            WriteImageToLocal(url, imgInBytes);
        }

        try
        {
            _urlToImageDic[url] = imgInBytes;
            texture = new Texture2D(1, 1);
            texture.LoadImage(_urlToImageDic[url]);
            _urlToTexture[url] = texture;
        }
        catch
        {
            imgInBytes = DownloadData(url);

            WriteImageToLocal(url, imgInBytes);
            _urlToImageDic[url] = imgInBytes;
            texture = new Texture2D(1, 1);
            texture.LoadImage(_urlToImageDic[url]);
            _urlToTexture[url] = texture;
        }

        return texture;
    }

    /// <summary>
    /// A change in the publish-status preference discards the current list. The method returns
    /// false and flags the loop until a new list arrives.
    /// </summary>
    public bool IsReadyToGetMyStudioModelList()
    {
        var publishStatus = _homeScreenGalleryPreferences.MyModelsPublishStatusFilter.Value;
        if (_lastMyStudioPublishStatus != publishStatus)
        {
            lock (syncRoot_modelList)
            {
                MyStudioModelList = null;
                isWaitingMyStudioModelList = true;
            }

            _lastMyStudioPublishStatus = publishStatus;
        }

        if (MyStudioModelList != null)
        {
            return true;
        }

        // The flag is set again on every miss, so the loop keeps retrying until a list is stored.
        isWaitingMyStudioModelList = true;


        return false;
    }

    public bool IsReadyToGetModelList(int nPage, int nPageSize, int idUser = 0, string strTextFilter = "")
    {
        var sortType = _homeScreenGalleryPreferences.SortType.Value;
        var sortOrder = _homeScreenGalleryPreferences.SortOrder.Value;
        var publishedFilter = _homeScreenGalleryPreferences.PublishDateFilter.Value;
        var visibilityFilter = _homeScreenGalleryPreferences.VisibilityFilter.Value;
        // The category preference is kept as a string; a value that does not parse as
        // CategoryFilter falls back to All.
        var categoryFilter = System.Enum.TryParse(_homeScreenGalleryPreferences.CategoryFilter.Value, out CategoryFilter category) ? category : CategoryFilter.All;

        return IsReadyToGetModelList(nPage, nPageSize, sortType, sortOrder, publishedFilter,
            visibilityFilter, categoryFilter, strTextFilter, idUser);
    }

    private bool IsReadyToGetModelList(int nPage, int nPageSize, SortType sortType, SortOrder sortOrder,
        PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter,
        string textFilter, int idUser)
    {
        // Page contents depend on every query value, so any change drops all cached pages and
        // pending requests before the new values are stored.
        if (_lastSortType != sortType || _lastSortOrder != sortOrder || _lastPublishedFilter != publishedFilter ||
            _lastVisibilityFilter != visibilityFilter || _lastCategoryFilter != categoryFilter ||
            _lastTextFilter != textFilter
            || _lastUserId != idUser)
        {
            lock (syncRoot_modelList)
            {
                pageNumToModelListDic.Clear();
                _requestWaitingPageNumSet.Clear();
            }

            _lastSortType = sortType;
            _lastSortOrder = sortOrder;
            _lastPublishedFilter = publishedFilter;
            _lastVisibilityFilter = visibilityFilter;
            _lastCategoryFilter = categoryFilter;
            _lastTextFilter = textFilter;
            _lastUserId = idUser;
        }

        // Also true for failed pages stored as null, so polling stops for them.
        if (pageNumToModelListDic.ContainsKey(nPage))
        {
            return true;
        }

        lock (syncRoot_modelList)
        {
            if (!_requestWaitingPageNumSet.Contains(nPage))
            {
                _requestWaitingPageNumSet.Add(nPage);
            }
        }

        return false;
    }

    /// <summary>
    /// Clears every cached list and pending page and flags any request in flight so its results are
    /// not stored.
    /// </summary>
    public void Refresh()
    {
        lock (syncRoot_modelList)
        {
            pageNumToModelListDic.Clear();
            _requestWaitingPageNumSet.Clear();
            MyStudioModelList = null;
            isNeedToAbortPrevRequest = true;
        }
    }

    /// <summary>
    /// Looks in memory, then on disk, copying a disk hit into memory. On a miss the URL is queued
    /// once.
    /// </summary>
    public bool IsReadyToImage(String url)
    {
        if (_urlToImageDic.ContainsKey(url))
        {
            return true;
        }

        var imgInBytes = LoadCachedImage(url);
        if (imgInBytes != null)
        {
            _urlToImageDic[url] = imgInBytes;
            return true;
        }

        lock (syncRoot_image)
        {
            if (!_requestWaitingImageURLQueue.Contains(url))
            {
                _requestWaitingImageURLQueue.Enqueue(url);
            }
        }

        return false;
    }

    public void Test()
    {
        // Logs the cached path for a sample URL and how it splits into file name and directory.
        var testPath = GetCachedPathForImage("//files.example/19/871/871217.png");
        Debug.Log(testPath);
        var fileName = Path.GetFileName(testPath);
        var dirPath = Path.GetDirectoryName(testPath);
        Debug.Log(fileName + ", " + dirPath);
    }

    /// <summary>
    /// Creates the directories taken from the URL path before writing the file.
    /// </summary>
    private void WriteImageToLocal(String url, byte[] imgInBytes)
    {
        string filePath = GetCachedPathForImage(url);
        string dirPath = Path.GetDirectoryName(filePath);

        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }

        File.WriteAllBytes(filePath, imgInBytes);
    }

    private byte[] LoadCachedImage(String url)
    {
        var cachedFilePath = GetCachedPathForImage(url);
        if (!File.Exists(cachedFilePath))
        {
            return null;
        }

        try
        {
            // A read error is logged and handled like a missing file.
            return File.ReadAllBytes(cachedFilePath);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return null;
        }
    }

    /// <summary>
    /// A URL of the form //host/path maps to directoryForCachedImage + host/path; any other string
    /// is appended as it is.
    /// </summary>
    private String GetCachedPathForImage(String url)
    {
        var cachedFilePath = url.StartsWith("//")
            ? directoryForCachedImage + url.Substring("//".Length)
            : directoryForCachedImage + url;

        return cachedFilePath;
    }

    /// <summary>
    /// _cachedGalleryItemDirectory is a special directory that contains all the data that are associated with
    /// the model gallery. Below is how the paths are used.
    ///
    /// All the directory strings end with a directory separator unless specified otherwise
    ///
    /// fields;
    /// _cachedGalleryItemDirectory : the root directory
    /// directoryForCachedImage : the directory to keep the cached images for the gallery items. Thumbnails and feature images.
    /// directoryForCachedIo: this is the directory to keep the cached IO files for the model gallery items
    ///
    /// filePathForCachedDefaultModelList: this is the file path to save the cached default model list in a JSON format
    ///
    /// </summary>
    private void InitializePaths(DynamicPathBase cachedGalleryPath)
    {
        _cachedGalleryItemDirectory = cachedGalleryPath.Path;

        // The trailing separator lets the derived paths below be built by plain concatenation.
        if (!_cachedGalleryItemDirectory.EndsWith(Path.DirectorySeparatorChar))
        {
            _cachedGalleryItemDirectory += Path.DirectorySeparatorChar;
        }

        filePathForCachedDefaultModelList = _cachedGalleryItemDirectory + "defaultModelList.json";
        directoryForCachedImage = _cachedGalleryItemDirectory + "img" + Path.DirectorySeparatorChar;
        directoryForCachedIo = _cachedGalleryItemDirectory + "model" + Path.DirectorySeparatorChar;
    }

    public void Terminate()
    {
        mIsTerminated = true;
    }

    private byte[] DownloadData(String url)
    {
        using (var client = new WebClientWithTimeout(null))
        {
            client.Timeout = 5000;
            client.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 2.0.50727; .NET4.0C; .NET4.0E)";
            try
            {
                return client.DownloadData("https://" + url.Substring(2));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogError(e.StackTrace);
                return null;
            }
        }
    }

    public void ToggleLike(StudioModelInfo modelInfo)
    {
        // Updates the UI at once: with 10 likes and not liked, the model shows 11 and liked before
        // the server answers. The server result is not awaited.
        var nextStatus = !modelInfo.IsLiked;
        modelInfo.ModelBasic.LikesCount += nextStatus ? 1 : -1;
        if (modelInfo.IsReadyModelDetail)
        {
            modelInfo.ModelDetail.LikesCount += nextStatus ? 1 : -1;
        }
        modelInfo.ModelBasic.IsModelLiked = nextStatus;
        modelInfo.NotifyLikeStatusChange();

        ToggleLikeAsync(modelInfo.ModelBasic.ModelId);
    }

    public void IncrementModelViewCount(StudioModelInfo modelInfo)
    {
        // Passing true asks the backend to count a view. The local counts are raised without
        // waiting for the reply.
        _galleryAPI.GetModelDetailAsync(modelInfo.ModelBasic.ModelId, true);

        modelInfo.ModelBasic.ViewCount += 1;
        modelInfo.ModelDetail.ViewCount += 1;

        modelInfo.NotifyViewCountChange();
    }

    /// <summary>
    /// Fetches the detail without counting a view, assigns it and then runs the callback.
    /// </summary>
    public async void InitializeModelDetail(StudioModelInfo modelInfo, Action callback = null)
    {
        var modelDetail = await GetModelDetailAsync(modelInfo.ModelBasic.ModelId, false);
        modelInfo.ModelDetail = modelDetail;
        callback?.Invoke();
    }

    /// <summary>
    /// Backgroud task to download models. In order not to saturate the network, we limit the frequency of
    /// requesting to 1.
    /// </summary>
    /// <returns></returns>
    private async UniTaskVoid DownloadMyModelsTaskAsnyc()
    {
        var pageNumList = new List<int>();

        while (!mIsTerminated)
        {
            // Polls every 30 ms and waits another 100 ms when there is nothing to do.
            await UniTask.Delay(30);

            if (_requestWaitingPageNumSet.Count == 0 && !isWaitingMyStudioModelList)
            {
                await UniTask.Delay(100);
                continue;
            }

            try
            {
                // Backs off for one second when the server is offline or the status check throws,
                // then retries.
                if (!await _studioServerStatusAPI.Value.IsServerOnlineAsync())
                {
                    await UniTask.Delay(1000);
                    continue;
                }
            }
            catch
            {
                await UniTask.Delay(1000);
                continue;
            }

            try // These need to be in separated try blocks
            {
                // Needs a logged-in user, and the surge guard is keyed by the publish status.
                if (isWaitingMyStudioModelList && _priviNexLoginService.IsLoggedIn && _apiCallSurgeGuard.IsReadyToCall(_lastMyStudioPublishStatus.ToString()))
                {
                    var list  = await GetMyModelListAsync(SortType.MostRecent, SortOrder.Descending, _lastMyStudioPublishStatus);

                    MyStudioModelList = list;

                    // A null result becomes an empty list, so the poll returns true, and the
                    // network problem is flagged. The waiting flag is cleared in both cases.
                    if (MyStudioModelList == null)
                    {
                        MyStudioModelList = new UserModelList();
                        HasNetworkProblem = true;
                    }
                    else
                    {
                        HasNetworkProblem = false;
                    }

                    isWaitingMyStudioModelList = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                await UniTask.Delay(1000);
            }

            try
            {
                // Cleared before the snapshot, so only a Refresh during the await below can set it
                // again.
                isNeedToAbortPrevRequest = false;

                pageNumList.Clear();

                // Works on a snapshot so the set can change while the request is in flight.
                lock (syncRoot_modelList) pageNumList.AddRange(_requestWaitingPageNumSet);

                if (pageNumList.Count > 0)
                {
                    // The key joins the page numbers with the query values, for example
                    // "1_2_50_MostRecent_…", so the surge guard sees matching requests as the same
                    // call.
                    var apiCallIdentifier = (String) null;

                    foreach (int pageNum in pageNumList)
                    {
                        apiCallIdentifier += pageNum.ToString() + "_";
                    }

                    apiCallIdentifier += DefaultPageSize.ToString() + "_" + _lastSortType.ToString() + "_" +
                                         _lastSortOrder.ToString() + "_" + _lastPublishedFilter.ToString() + "_" +
                                         _lastVisibilityFilter.ToString() + "_" + _lastCategoryFilter.ToString() + "_" +
                                         _lastTextFilter + "_" + _lastUserId.ToString();

                    if (!_apiCallSurgeGuard.IsReadyToCall(apiCallIdentifier))
                    {
                        // When the guard refuses, the pages stay pending and are retried on a
                        // later pass.
                        continue;
                    }

                    var resultDic = await GetModelListAsync(pageNumList, DefaultPageSize, _lastSortType, _lastSortOrder, _lastPublishedFilter, _lastVisibilityFilter, _lastCategoryFilter, _lastTextFilter, _lastUserId);

                    lock (syncRoot_modelList)
                    {
                        if (!isNeedToAbortPrevRequest)
                        {
                            // Clears the whole pending set and first marks every requested page as
                            // null, so failed pages count as loaded.
                            _requestWaitingPageNumSet.Clear();
                            foreach (int pageNum in pageNumList)
                            {
                                pageNumToModelListDic[pageNum] = null;
                            }

                            // Results are stored only when every requested page came back; a
                            // partial answer leaves all of them null.
                            if (resultDic != null && resultDic.Count == pageNumList.Count)
                            {
                                foreach (var item in resultDic)
                                {
                                    pageNumToModelListDic[item.Key] = item.Value;
                                }

                                HasNetworkProblem = false;
                            }
                            else
                            {
                                HasNetworkProblem = true;
                            }
                        }
                    }

                    // Waits a second after a failed fetch before the next pass.
                    if (HasNetworkProblem)
                    {
                        await UniTask.Delay(1000);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                await UniTask.Delay(1000);
            }
        }
    }


    /// <summary>
    /// Downloads the queued images and caches them locally.
    /// </summary>
    /// <returns></returns>
    private async UniTaskVoid DownloadImagesInQueueTaskAsync()
    {
        // Downloads one queued URL per pass, with the same online check and back-off as the model
        // loop.
        while (!mIsTerminated)
        {
            await UniTask.Delay(30);

            if (_requestWaitingImageURLQueue.Count == 0)
            {
                await UniTask.Delay(100);
                continue;
            }

            try
            {
                if (!await _studioServerStatusAPI.Value.IsServerOnlineAsync())
                {
                    await UniTask.Delay(1000);
                    continue;
                }
            }
            catch
            {
                await UniTask.Delay(1000);
                continue;
            }

            try
            {
                string url = null;

                lock (syncRoot_image)
                {
                    url = _requestWaitingImageURLQueue.Dequeue();
                }

                // A failed download is dropped after dequeue; the next IsReadyToImage poll for
                // that URL queues it again.
                var data = DownloadData(url);
                if (data != null)
                {
                    _urlToImageDic[url] = data;
                    WriteImageToLocal(url, data);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Zenject method injection; it supplies the services used by the loops and the API wrappers.
    /// </summary>
    [Inject]
    public void Init(
        GalleryAPI galleryAPI,
        LazyInject<IStudioServerStatusAPI> studioServerStatusAPI,
        IPriviNexLoginService priviNexLoginService)
    {
        _galleryAPI = galleryAPI;
        _studioServerStatusAPI = studioServerStatusAPI;
        _priviNexLoginService = priviNexLoginService;
    }

    /// <summary>
    /// Builds the paths and creates the root directory, then starts both loops, creates the surge
    /// guard and publishes Instance.
    /// </summary>
    public void Initialize()
    {
        InitializePaths(_cachedGalleryPath);
        if (!Directory.Exists(_cachedGalleryItemDirectory))
        {
            Directory.CreateDirectory(_cachedGalleryItemDirectory);
        }

        DownloadMyModelsTaskAsnyc().Forget();
        DownloadImagesInQueueTaskAsync().Forget();

        _apiCallSurgeGuard = new APICallSurgeGuard(1);
        Instance = this;
    }

    /// <summary>
    /// Ending the loops is the only cleanup; cached data stays in memory and on disk.
    /// </summary>
    public void Dispose()
    {
        Terminate();
    }

    /// <summary>
    /// Zenject validation fails when no gallery path asset is bound.
    /// </summary>
    public void Validate()
    {
        if (_cachedGalleryPath == null)
        {
            throw new ZenjectException(k_InjectedPathError + "Cached Gallery Path");
        }
    }

    /// <summary>
    /// Thin wrappers that forward their arguments to GalleryAPI and await the result.
    /// </summary>
    private async UniTask<UserModelDetail> GetModelDetailAsync(int idModel, bool incrementBackendViewCount = true)
    {
        return await _galleryAPI.GetModelDetailAsync(idModel, incrementBackendViewCount);
    }

    private async UniTask<bool> ToggleLikeAsync(int idModel)
    {
        return await _galleryAPI.ToggleLikeAsync(idModel);
    }

    private async UniTask<Dictionary<int, UserModelList>> GetModelListAsync(List<int> pageNumList, int pageSize,
        SortType sortType = SortType.MostRecent, SortOrder sortOrder = SortOrder.Descending,
        PublishedFilter publishedFilter = PublishedFilter.All, VisibilityFilter visibilityFilter = VisibilityFilter.Public,
        CategoryFilter categoryFilter = CategoryFilter.Everything, string textFilter = "",
        int idUser = 0)
    {
        return await _galleryAPI.GetModelListAsync(pageNumList, pageSize, sortType, sortOrder, publishedFilter,
            visibilityFilter, categoryFilter, textFilter, idUser);
    }

    private async UniTask<UserModelList> GetMyModelListAsync(SortType sortType, SortOrder sortOrder, PublishStatus publishStatus)
    {
        return await _galleryAPI.GetMyModelListAsync(sortType, sortOrder, publishStatus);
    }

    private async UniTask<bool> DownloadIOFileAsync(int idModel, string outputPath, IProgress<float> progressReporter = null)
    {
        return await _galleryAPI.DownloadIOFileAsync(idModel, outputPath, progressReporter);
    }
}
