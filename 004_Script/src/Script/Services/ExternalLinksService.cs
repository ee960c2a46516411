/*
 * Resolves named external destinations to URL strings for the rest of the app. It starts from a
 * built-in table keyed by each enum value's description string. The constructor also starts a
 * background download of the server's link list. When that download succeeds, the server entries
 * are laid over a copy of the table and the copy replaces it. Until then, or if the download fails
 * or comes back empty, every lookup answers from the built-in table alone.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.Common.Client;

namespace Script.Services {
    public class ExternalLinksService : IExternalLinksService {
        /// <summary>
        /// Content service used only by the background download to fetch the server's link list.
        /// </summary>
        private readonly IContentAPI _contentAPI;
        /// <summary>
        /// Not readonly, because a successful download swaps in a new dictionary. Keys are
        /// description strings rather than enum values, so server entries, whose Text field is a
        /// string, can be matched against them. The collection initializer calls Add, so each enum
        /// value here must have a distinct description string or construction throws.
        /// </summary>
        private Dictionary<string, string> _keyToURLMap = new() {
            { ExternalLinkKeyEnum.StudioLandingPage.ToDescriptionString(), "https://www.partshub.example/v3/studio/main.page" },
            { ExternalLinkKeyEnum.FailToInitializePage.ToDescriptionString(), "https://www.partshub.example/v3/studio/fail_initialize.page" },
            { ExternalLinkKeyEnum.BuildTogetherRelayServer.ToDescriptionString(), "https://relay.prod.studio.partshub.example" },
            { ExternalLinkKeyEnum.NPSSurvey_VisitorID.ToDescriptionString(), "https://npssurveyinvite.services.toyco.example/InviteTriggers" },
            { ExternalLinkKeyEnum.NPSSurvey.ToDescriptionString(), "https://ips-invite.iperceptions.com/secondInvitation/CustomInvitations/SURVEY_ID/survey1.html?&sdfc=SURVEY_SDFC_ID&lID=1&source=SURVEY_SOURCE_ID&visitorID={0}&sessionID=SURVEY_SESSION_ID&device=desktop&hs1=SURVEY_HS1_ID&hs2=SURVEY_SOURCE_ID&ipe_v{{visitor_id}}&ipe_s{{sessionid}}&uni=1&isEvo=1&rn={{project_id}}&pID=1&referrer=https%3A//www.partshub.example/v3/survey/studio_feedback.page&res=800x600&siteID=1000" },
            { ExternalLinkKeyEnum.LDraw.ToDescriptionString(), "https://ldraw.org" },
            { ExternalLinkKeyEnum.PovRay.ToDescriptionString(), "http://povray.org" },
            { ExternalLinkKeyEnum.EyesightRenderer.ToDescriptionString(), "https://www.partshub.example/help.asp?helpID=2079" },
            { ExternalLinkKeyEnum.TermsOfService.ToDescriptionString(), "https://www.partshub.example/help.asp?helpID=1919" },
            { ExternalLinkKeyEnum.HelpPage.ToDescriptionString(), "https://studiohelp.partshub.example" },
            { ExternalLinkKeyEnum.UserForum.ToDescriptionString(), "http://forum.partshub.example" },
            { ExternalLinkKeyEnum.MOCManagement_MyBaseplate.ToDescriptionString(), "https://www.partshub.example/v2/build/baseplate.page" },
            { ExternalLinkKeyEnum.MOCManagement_GalleryModel.ToDescriptionString(), "https://www.partshub.example/v3/studio/design.page" },
            { ExternalLinkKeyEnum.Forum_SubmitFeedback.ToDescriptionString(), "https://forum.partshub.example/viewforum.php?f=4" },
            { ExternalLinkKeyEnum.Forum_SubmitFeedback_EA.ToDescriptionString(), "https://forum.partshub.example/posting.php?mode=post&f=12" },
            { ExternalLinkKeyEnum.Forum_RequestMissingParts.ToDescriptionString(), "https://forum.partshub.example/viewforum.php?f=6" },
            { ExternalLinkKeyEnum.PriviNex_Search.ToDescriptionString(), "https://www.partshub.example/v2/search.page" },
            { ExternalLinkKeyEnum.PriviNex_ItemImageURL.ToDescriptionString(), "https://img.partshub.example/ItemImage" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL.ToDescriptionString(), "https://www.partshub.example/v2/catalog/catalogitem.page" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_CatalogList.ToDescriptionString(), "https://www.partshub.example/catalogList.asp" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_ContentsSearch.ToDescriptionString(), "https://www.partshub.example/catalogItemInv.asp" },
            { ExternalLinkKeyEnum.PriviNex_User_CreateNewAccount.ToDescriptionString(), "https://www.partshub.example/v3/register/main.page" },
            { ExternalLinkKeyEnum.PriviNex_User_ForgotPassword.ToDescriptionString(), "https://www.partshub.example/v3/user/forgot_password.page" },
            { ExternalLinkKeyEnum.PriviNex_User_AccountRecovery.ToDescriptionString(), "https://www.partshub.example/v3/user/account_recovery.page" },
            { ExternalLinkKeyEnum.PartDesigner_DownloadPage.ToDescriptionString(), "https://www.partshub.example/v3/studio/partdesigner.page" },
            { ExternalLinkKeyEnum.Sketchfab_Login.ToDescriptionString(), "https://sketchfab.com/oauth2/token" },
            { ExternalLinkKeyEnum.Sketchfab_GetAPIToken.ToDescriptionString(), "https://sketchfab.com/v3/me" },
            { ExternalLinkKeyEnum.Sketchfab_UploadModel.ToDescriptionString(), "https://sketchfab.com/v3/models" },
            { ExternalLinkKeyEnum.HelpArticle_UploadAsAWantedList.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List" },
            { ExternalLinkKeyEnum.HelpArticle_Collision.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5412820155927-Collision" },
            { ExternalLinkKeyEnum.HelpArticle_SelectTool.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5410231515543-Selection-tool" },
            { ExternalLinkKeyEnum.HelpArticle_Snap.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5412087360919-Snap" },
            { ExternalLinkKeyEnum.HelpArticle_CreateANewDesign.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5603605102359-Create-a-new-design" },
            { ExternalLinkKeyEnum.HelpArticle_UndeterminedTypeParts.ToDescriptionString(), "https://www.partshub.example/help.asp?helpID=940" },
            { ExternalLinkKeyEnum.HelpArticle_AddToWantedList.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List" },
            { ExternalLinkKeyEnum.HelpArticle_Clone.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5412307707031-Clone" },
            { ExternalLinkKeyEnum.HelpArticle_Connect.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/6481651047319-Connect" },
            { ExternalLinkKeyEnum.HelpArticle_Grid.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5411879028375-Grid" },
            { ExternalLinkKeyEnum.HelpArticle_Hide.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5412918811287-Hide" },
            { ExternalLinkKeyEnum.HelpArticle_Instruction.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/categories/360002182253-Instruction-Maker" },
            { ExternalLinkKeyEnum.HelpArticle_Mosaic.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5625025298327-Mosaic" },
            { ExternalLinkKeyEnum.HelpArticle_Render.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5705001957399-Render" },
            { ExternalLinkKeyEnum.HelpArticle_StabilityTest.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/6501498505111-Stability-check" },
            { ExternalLinkKeyEnum.HelpArticle_UploadToMyStudio.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5705165651095-Uploading-your-designs-to-My-Studio" },
            { ExternalLinkKeyEnum.HelpArticle_CreateIntoSubmodel.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5625432131863-Submodel" },
            { ExternalLinkKeyEnum.HelpArticle_FindAlternatives.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/6502499385111-Finding-and-filtering-parts" },
            { ExternalLinkKeyEnum.HelpArticle_Hinge.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5411433123351-Hinge-and-Rotation-tool" },
            { ExternalLinkKeyEnum.HelpArticle_MirroredCopy.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/16031773580951" },
            { ExternalLinkKeyEnum.HelpArticle_Move.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/5411126626199-Translation-tool" },
            { ExternalLinkKeyEnum.HelpArticle_Replace.ToDescriptionString(), "https://studiohelp.partshub.example/hc/en-us/articles/6507503981207-Replace" },
        };

        /// <summary>
        /// Takes the content API and returns without waiting for the link download, so the object
        /// is usable at once.
        /// </summary>
        public ExternalLinksService(IContentAPI contentAPI) {
            _contentAPI = contentAPI;
            // Forget starts the download fire-and-forget. Any lookup made before the response
            // arrives sees only the built-in URLs.
            DownloadAndBuildExternalLinksMapAsync().Forget();
        }

        /// <summary>
        /// Converts the enum key to its description string and looks it up in whichever map is
        /// current. On a miss it returns false and sets linkURL to null.
        /// </summary>
        public bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL) {
            // Server entries whose Text matches no enum description still land in the map, but
            // they can never be reached here, because lookups only go through enum keys.
            return _keyToURLMap.TryGetValue(key.ToDescriptionString(), out linkURL);
        }

        /// <summary>
        /// The constructor passes no argument, so the shown code always requests the "en" list. Any
        /// failure leaves the existing map untouched.
        /// </summary>
        private async UniTaskVoid DownloadAndBuildExternalLinksMapAsync(string locale = "en") {
            // An exception thrown by this call is not caught here. It ends the method before any
            // change to the map.
            var response = await _contentAPI.GetExternalLinksAsync(locale);

            // Only an exact 200 status counts as success. Any other code, including other 2xx
            // values, is logged with its status and error text and leaves the built-in table in
            // place.
            if ((int)response.StatusCode != 200) {
                // The failure is logged rather than thrown, because the task was started with
                // Forget and has no caller waiting on it.
                UnityEngine.Debug.LogException(new StudioWebServiceException("Failed to download external links.", response.StatusCode, response.ErrorText));
                return;
            }

            // A missing Data object, a null Links list or an empty list are all handled the same
            // way. An empty response would add nothing, so the method logs and keeps the current
            // map.
            if (response.Data?.Links == null || response.Data.Links.Count <= 0) {
                UnityEngine.Debug.LogException(new Exception("External links response is empty."));
                return;
            }
            
            // Works on a copy so that the live map is never seen half-updated. Built-in entries
            // absent from the response keep their default URLs.
            var keyToURLMap = new Dictionary<string, string>(_keyToURLMap);

            // Each server entry is applied in list order.
            foreach (var linkInfo in response.Data.Links) {
                // The indexer either overwrites or adds, and never throws on a repeated key. If
                // the response's Text equals HelpPage's description with a different Href, that
                // key now returns the server URL. If the response lists the same Text twice, the
                // later Href wins.
                keyToURLMap[linkInfo.Text] = linkInfo.Href;
            }

            // Replaces the whole map in a single reference assignment. A lookup therefore uses
            // either the old dictionary or the fully merged new one, never one still being filled.
            _keyToURLMap = keyToURLMap;
        }
    }
}
