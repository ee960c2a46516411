/*
 * Names each external link with a member that carries a Description path, and declares a
 * try-pattern lookup from a member to a link URL. System.ComponentModel supplies the Description
 * attribute used on the members.
 */
using System.ComponentModel;
using Zenject;

namespace Script.Services
{
	/// <summary>
	/// Each key's Description holds a slash path; nested paths such as
	/// "/PriviNex/Catalog/PartCatalogURL" become underscores in the name.
	/// </summary>
	public enum ExternalLinkKeyEnum
	{
		/// <summary>
		/// None is the only member without a Description, so it carries no path.
		/// </summary>
		None,
		[Description("/StudioLandingPage")]
		StudioLandingPage,
		
		[Description("/FailToInitializePage")]
		FailToInitializePage,
		
		[Description("/BuildTogetherRelayServer")]
		BuildTogetherRelayServer,

		[Description("/NPSSurvey/VisitorID")]
		NPSSurvey_VisitorID,

		[Description("/NPSSurvey")]
		NPSSurvey,

		[Description("/LDraw")]
		LDraw,

		/// <summary>
		/// Here the path keeps a hyphen, and the member name drops it rather than using an
		/// underscore.
		/// </summary>
		[Description("/Pov-Ray")]
		PovRay,

		[Description("/EyesightRenderer")]
		EyesightRenderer,

		[Description("/TermsOfService")]
		TermsOfService,

		[Description("/HelpPage")]
		HelpPage,

		[Description("/UserForum")]
		UserForum,

		[Description("/MOCManagement/MyBaseplate")]
		MOCManagement_MyBaseplate,

		[Description("/MOCManagement/GalleryModel")]
		MOCManagement_GalleryModel,

		[Description("/Forum/SubmitFeedback")]
		Forum_SubmitFeedback,

		/// <summary>
		/// The underscore before EA is already in the path itself, so not every underscore in a
		/// name stands for a slash.
		/// </summary>
		[Description("/Forum/SubmitFeedback_EA")]
		Forum_SubmitFeedback_EA,

		[Description("/Forum/RequestMissingParts")]
		Forum_RequestMissingParts,

		/// <summary>
		/// The PriviNex members below reach three path levels, as in the Catalog and User groups.
		/// </summary>
		[Description("/PriviNex/Search")]
		PriviNex_Search,

		[Description("/PriviNex/ItemImageURL")]
		PriviNex_ItemImageURL,

		[Description("/PriviNex/Catalog/PartCatalogURL")]
		PriviNex_Catalog_PartCatalogURL,

		[Description("/PriviNex/Catalog/CatalogList")]
		PriviNex_Catalog_CatalogList,

		[Description("/PriviNex/Catalog/ContentsSearch")]
		PriviNex_Catalog_ContentsSearch,

		[Description("/PriviNex/User/CreateNewAccount")]
		PriviNex_User_CreateNewAccount,

		[Description("/PriviNex/User/ForgotPassword")]
		PriviNex_User_ForgotPassword,

		[Description("/PriviNex/User/AccountRecovery")]
		PriviNex_User_AccountRecovery,

		[Description("/PartDesigner/DownloadPage")]
		PartDesigner_DownloadPage,

		[Description("/Sketchfab/Login")]
		Sketchfab_Login,

		[Description("/Sketchfab/GetAPIToken")]
		Sketchfab_GetAPIToken,

		[Description("/Sketchfab/UploadModel")]
		Sketchfab_UploadModel,

		/// <summary>
		/// Every member from here to the end shares the /HelpArticle path prefix.
		/// </summary>
		[Description("/HelpArticle/UploadAsAWantedList")]
		HelpArticle_UploadAsAWantedList,

		[Description("/HelpArticle/Collision")]
		HelpArticle_Collision,

		[Description("/HelpArticle/SelectTool")]
		HelpArticle_SelectTool,

		[Description("/HelpArticle/Snap")]
		HelpArticle_Snap,

		[Description("/HelpArticle/CreateANewDesign")]
		HelpArticle_CreateANewDesign,

		[Description("/HelpArticle/UndeterminedTypeParts")]
		HelpArticle_UndeterminedTypeParts,

		[Description("/HelpArticle/AddToWantedList")]
		HelpArticle_AddToWantedList,

		[Description("/HelpArticle/Clone")]
		HelpArticle_Clone,

		[Description("/HelpArticle/Connect")]
		HelpArticle_Connect,

		[Description("/HelpArticle/Grid")]
		HelpArticle_Grid,

		[Description("/HelpArticle/Hide")]
		HelpArticle_Hide,

		[Description("/HelpArticle/Instruction")]
		HelpArticle_Instruction,

		[Description("/HelpArticle/Mosaic")]
		HelpArticle_Mosaic,

		[Description("/HelpArticle/Render")]
		HelpArticle_Render,

		[Description("/HelpArticle/StabilityTest")]
		HelpArticle_StabilityTest,

		[Description("/HelpArticle/UploadToMyStudio")]
		HelpArticle_UploadToMyStudio,

		[Description("/HelpArticle/CreateIntoSubmodel")]
		HelpArticle_CreateIntoSubmodel,

		[Description("/HelpArticle/FindAlternatives")]
		HelpArticle_FindAlternatives,

		[Description("/HelpArticle/Hinge")]
		HelpArticle_Hinge,

		[Description("/HelpArticle/MirroredCopy")]
		HelpArticle_MirroredCopy,

		[Description("/HelpArticle/Move")]
		HelpArticle_Move,

		[Description("/HelpArticle/Replace")]
		HelpArticle_Replace,
	}
	public interface IExternalLinksService
	{
		/// <summary>
		/// Try pattern: the bool says whether a URL was found for the key, and linkURL carries it.
		/// </summary>
		public bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL);
	}
}
