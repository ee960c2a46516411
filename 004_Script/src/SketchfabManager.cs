using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Common.Path;

/// <summary>
/// Keeps the folder of the Sketchfab export's cached data and uploads an exported model to the
/// address of the Sketchfab upload link (or the endpoint map's redirect of it), with the user's
/// Sketchfab API token.
/// </summary>
public class SketchfabManager
{
    private const string k_Title = "Export to Sketchfab";

    private static readonly HttpClient s_client = new HttpClient();

    private readonly IExternalLinksService _externalLinksService;
    private readonly IExternalEndPointsMapService _externalEndPointsMapService;
    private readonly Preferences _preferences;

    public string CachedDataPath { get; }

    public SketchfabManager(DynamicPathBase cachedSketchfabDataPath, IExternalLinksService externalLinksService,
        IExternalEndPointsMapService externalEndPointsMapService, Preferences preferences)
    {
        CachedDataPath = cachedSketchfabDataPath.Path;
        Directory.CreateDirectory(CachedDataPath);
        _externalLinksService = externalLinksService;
        _externalEndPointsMapService = externalEndPointsMapService;
        _preferences = preferences;
    }

    /// <summary>
    /// Signed out (no token), nothing is sent; an upload refused or not answered is reported.
    /// </summary>
    public async UniTask UploadAsync(string filePath, string modelName)
    {
        string token = _preferences.SketchfabPref.ApiToken;
        if (string.IsNullOrEmpty(token))
        {
            OkayWindow.Instantiate("Please sign in to Sketchfab to upload your model.", k_Title);
            return;
        }

        _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.Sketchfab_UploadModel, out string url);
        if (_externalEndPointsMapService.TryGetRedirectUriString(url, out string redirectUri))
            url = redirectUri;
        ProgressCircular.Show("Uploading...");
        bool uploaded;
        try
        {
            using var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(File.ReadAllBytes(filePath)), "modelFile", Path.GetFileName(filePath) },
                { new StringContent(modelName), "name" },
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Token", token);
            using HttpResponseMessage response = await s_client.SendAsync(request);
            uploaded = response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            uploaded = false;
        }
        ProgressCircular.Hide();
        OkayWindow.Instantiate(uploaded ? "\"" + modelName + "\" was uploaded to Sketchfab." : "Failed to upload the model to Sketchfab.", k_Title);
    }
}
