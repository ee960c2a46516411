/*
 * Builds the home screen popup from its visual tree. The constructor looks up named elements,
 * wraps each tab's element in a component made by an injected factory, and registers the tabs with
 * a TabViewComponent. Button clicks, back and forward navigation and keyboard shortcuts are
 * forwarded as parameterless events for outside code to handle. Display state is pushed in through
 * properties (SignedInUser, BackButtonMode, IsFirstLaunch, IsEarlyAccess, ShowBlockingOverlay)
 * whose setters restyle the matching elements at once. The display-on-start toggle and the
 * DisplayOnStart observable are kept in step in both directions, and TabView is disposed when the
 * view root is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
	public class HomeScreenView : PopupView, IHomeScreenView
	{
		/// <summary>
		/// UpdateLogo adds this class to the logo element while IsEarlyAccess is true and removes
		/// it otherwise.
		/// </summary>
		public const string  StudioEarlyAccessLogoClassName = "logo--early-access";

		/// <summary>
		/// Element names looked up with Q in the constructor. A name missing from the tree makes Q
		/// return null, and the first use of that element then fails with a null reference.
		/// </summary>
		private const string k_StudioLogoElementName   = "StudioLogo";
		private const string k_SignInButtonName        = "SignInButton";
		private const string k_SignOutButtonName       = "SignOutButton";
		private const string k_SignedInElementName     = "SignedInElement";
		private const string k_UsernameLabelName       = "UsernameLabel";
		private const string k_NewButtonName           = "NewButton";
		private const string k_OpenButtonName          = "OpenButton";
		private const string k_HomeTabButtonName       = "HomeTabButton";
		private const string k_GalleryTabButtonName    = "GalleryTabButton";
		private const string k_MyStudioTabButtonName   = "MyStudioTabButton";
		private const string k_LEGOSetsTabButtonName   = "LEGOSetsTabButton";
		private const string k_HelpButtonName          = "HelpTabButton";
		private const string k_ForumButtonName         = "ForumTabButton";
		private const string k_TutorialButtonName      = "TutorialTabButton";
		private const string k_FeedbackTabButtonName   = "FeedbackTabButton";
		private const string k_DisplayOnStartToggleName = "DisplayOnStartToggle";
		private const string k_BackButtonName           = "BackButton";
		private const string k_WelcomeLabelName         = "WelcomeLabel";
		private const string k_BackButtonLabelName      = "BackButtonLabel";
		private const string k_AvatarImageName          = "AvatarImage";
		private const string k_BlockingOverlayName      = "BlockingOverlay";

		/// <summary>
		/// Containers for each tab's content. Each one is handed both to its tab factory and to
		/// TabView, so the tab component and the tab switcher act on the same element.
		/// </summary>
		private const string k_HomeTabElementName           = "HomeScreen_HomeTab";
		private const string k_GalleryTabElementName        = "HomeScreen_GalleryTab";
		private const string k_ModelDetailsTabElementName    = "HomeScreen_ModelDetailsTab";
		private const string k_MyStudioTabElementName       = "HomeScreen_MyStudioAndMyLikesTab";
		private const string k_LEGOSetDetailsElementName    = "HomeScreen_LEGOSetDetailsTab";
		private const string k_LEGOSetsTabElementName       = "HomeScreen_LEGOSetsTab";

		/// <summary>
		/// UpdateBackButtonElement shows the first caption in CloseScreen mode and the second in
		/// any other mode except None. When the mode is None the back button is hidden, and a
		/// welcome string chosen by IsFirstLaunch is shown instead.
		/// </summary>
		public const string BackButtonTextCloseScreen = "Back to Building";
		public const string BackButtonTextLastTab = "Back";
		public const string WelcomeTextFirstLaunch = "Welcome to Studio!";
		public const string WelcomeText = "Welcome back to Studio!";

		/// <summary>
		/// Passed to TabViewComponent as its inactive-tab class and its active-button class.
		/// </summary>
		public const string InactiveTabClass      = "tab--inactive";
		public const string ActiveTabButtonClass = "tab-list__button--current";

		/// <summary>
		/// Help link given to the New button's tooltip as its custom help address.
		/// </summary>
		private const string k_HelpLinkCreateNew = "https://studiohelp.example/hc/en-us/articles/5603605102359-Create-a-new-design";
		/// <summary>
		/// Also used by other gallery-style lists, such as the list in
		/// HomeScreenMyStudioTabViewComponent. The vector repeats GalleryItemSpacing on both axes
		/// but is a separate value, so changing one does not change the other.
		/// </summary>
		public static readonly Vector2 GalleryItemSpacingVector = new Vector2(16f, 16f);
		public const   int             GalleryItemWidth         = 360;
		public const   int             GalleryItemHeight        = 324;
		public const   int             GalleryItemSpacing       = 16;
		/// <summary>
		/// Built from the 360 by 324 base size given by GalleryItemWidth and GalleryItemHeight,
		/// plus a second argument of 270 that ResponsiveItemSizing interprets.
		/// </summary>
		public static readonly IListViewItemSizing GalleryItemSizing       = new ResponsiveItemSizing(
			new Vector2(GalleryItemWidth, GalleryItemHeight),
			270
		);
		/// <summary>
		/// Kept in a field, unlike the other tooltips, because UpdateBackButtonElement enables it
		/// only in CloseScreen mode.
		/// </summary>
		private readonly TooltipManipulator _backButtonTooltip;

		public VisualElement RootElement { get; }

		public VisualElement StudioLogoImage { get; }
		public Button        SignInButton    { get; }
		public Button        SignOutButton   { get; }
		public VisualElement SignedInElement { get; }
		public Label         UsernameLabel   { get; }

		public Button NewButton  { get; }
		public Button OpenButton { get; }

		public Button HomeTabButton       { get; }
		public Button GalleryTabButton    { get; }
		public Button MyStudioTabButton   { get; }
		public Button LEGOSetsTabButton   { get; }
		public Button HelpButton          { get; }
		public Button ForumButton         { get; }
		public Button TutorialButton      { get; }
		public Button FeedbackButton      { get; }
		public Toggle DisplayOnStartToggle { get; }

		public Button         BackButton       { get; }
		public Label          WelcomeLabel     { get; }
		public Label          BackButtonLabel  { get; }
		public VisualElement  AvatarImage      { get; }
		public VisualElement  BlockingOverlay  { get; }

		IHomeScreenHomeTabViewComponent IHomeScreenView.HomeTab => HomeTab;
		public HomeScreenHomeTabViewComponent HomeTab { get; }

		IHomeScreenGalleryTabViewComponent IHomeScreenView.GalleryTab => GalleryTab;
		public HomeScreenGalleryTabViewComponent GalleryTab { get; }

		IHomeScreenMyStudioAndMyLikesTabViewComponent IHomeScreenView.MyStudioAndMyLikesTab => MyStudioAndMyLikesTab;
		public HomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }

		IHomeScreenModelDetailsTabViewComponent IHomeScreenView.ModelDetailsTab => ModelDetailsTab;
		public HomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }

		IHomeScreenLEGOSetDetailsTabViewComponent IHomeScreenView.LEGOSetDetailsTab => LEGOSetDetailsTab;
		public HomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }

		IHomeScreenLEGOSetsTabViewComponent IHomeScreenView.LEGOSetsTab => LEGOSetsTab;
		public HomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }

		ITabViewComponent<HomeScreenTab> IHomeScreenView.TabView => TabView;

		public IObservableValue<bool> DisplayOnStart { get; }
		public TabViewComponent<HomeScreenTab> TabView { get; }
		
		public event Action SignInButtonPressed;
		public event Action SignOutButtonPressed;
		public event Action NewButtonPressed;
		public event Action OpenButtonPressed;
		public event Action HelpButtonPressed;
		public event Action ForumButtonPressed;
		public event Action FeedbackButtonPressed;
		public event Action TutorialButtonPressed;
		public event Action BackButtonPressed;
		public event Action ForwardButtonPressed;
		public event Action CloseButtonPressed;
		public event Action StudioLogoImagePressed;
		
		/// <summary>
		/// Null means signed out. Setting a value, null included, restyles the sign-in area
		/// immediately, and the getter returns the last value set.
		/// </summary>
		private IHomeScreenView.AccountInfo? _signedInUser;

		public IHomeScreenView.AccountInfo? SignedInUser
		{
			set
			{
				_signedInUser = value;
				UpdateSignedInElement();
			}

			get => _signedInUser;
		}

		private HomeScreenBackButtonMode _backButtonMode;
		/// <summary>
		/// Avatar picture read from the resolved style during construction. It is shown when a
		/// signed-in account has no usable avatar texture.
		/// </summary>
		private Texture2D                _originalAvatarTexture;

		public HomeScreenBackButtonMode BackButtonMode
		{
			set
			{
				_backButtonMode = value;
				UpdateBackButtonElement();
			}
			get => _backButtonMode;
		}

		/// <summary>
		/// Affects only the welcome text, which is visible while BackButtonMode is None. The setter
		/// reruns UpdateBackButtonElement so a change shows at once.
		/// </summary>
		private bool _isFirstLaunch;

		public bool IsFirstLaunch
		{
			get => _isFirstLaunch;
			set
			{
				_isFirstLaunch = value;
				UpdateBackButtonElement();
			}
		}

		/// <summary>
		/// Setting this shows or hides the feedback button and adds or removes the logo's
		/// early-access class together.
		/// </summary>
		private bool _isEarlyAccess;
		public bool IsEarlyAccess
		{
			get => _isEarlyAccess;
			set
			{
				_isEarlyAccess = value;
				UpdateFeedbackButtonElement();
				UpdateLogo();
			}
		}

		/// <summary>
		/// No backing field: the getter and setter read and write the overlay's inline display
		/// style directly, with true meaning Flex and false meaning None.
		/// </summary>
		public bool ShowBlockingOverlay
		{
			get => BlockingOverlay.style.display.value == DisplayStyle.Flex;
			set => BlockingOverlay.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
		}

		/// <summary>
		/// Order matters here. Elements are queried first because the tab factories, TabView and
		/// the click wiring all need them. _backButtonTooltip is created before the closing Update
		/// calls, because UpdateBackButtonElement dereferences it.
		/// </summary>
		public HomeScreenView(IViewRoot viewRoot, IShadowRoot shadowRoot, 
			HomeScreenHomeTabViewComponent.Factory   homeTabFactory, 
			HomeScreenGalleryTabViewComponent.Factory galleryTabFactory, 
			HomeScreenMyStudioAndMyLikesTabViewComponent.Factory myStudioAndLikesTabFactory, 
			HomeScreenModelDetailsTabViewComponent.Factory modelDetailsTabFactory, 
			HomeScreenLEGOSetDetailsTabViewComponent.Factory setDetailsTabFactory,
			HomeScreenLEGOSetsTabViewComponent.Factory setsTabFactory,
			ITooltipService tooltipService) : base(viewRoot, shadowRoot)
		{
			RootElement = VisualElement;
			StudioLogoImage = VisualElement.Q<VisualElement>(k_StudioLogoElementName);
			SignInButton  = VisualElement.Q<Button>(k_SignInButtonName);
			SignOutButton = VisualElement.Q<Button>(k_SignOutButtonName);
			SignedInElement = VisualElement.Q<VisualElement>(k_SignedInElementName);
			UsernameLabel   = VisualElement.Q<Label>(k_UsernameLabelName);
			NewButton       = VisualElement.Q<Button>(k_NewButtonName);
			OpenButton      = VisualElement.Q<Button>(k_OpenButtonName);

			HomeTabButton       = VisualElement.Q<Button>(k_HomeTabButtonName);
			GalleryTabButton    = VisualElement.Q<Button>(k_GalleryTabButtonName);
			MyStudioTabButton   = VisualElement.Q<Button>(k_MyStudioTabButtonName);
			LEGOSetsTabButton   = VisualElement.Q<Button>(k_LEGOSetsTabButtonName);
			HelpButton          = VisualElement.Q<Button>(k_HelpButtonName);
			ForumButton         = VisualElement.Q<Button>(k_ForumButtonName);
			TutorialButton      = VisualElement.Q<Button>(k_TutorialButtonName);
			FeedbackButton      = VisualElement.Q<Button>(k_FeedbackTabButtonName);
			DisplayOnStartToggle = VisualElement.Q<Toggle>(k_DisplayOnStartToggleName);

			BackButton      = VisualElement.Q<Button>(k_BackButtonName);
			WelcomeLabel    = VisualElement.Q<Label>(k_WelcomeLabelName);
			BackButtonLabel = VisualElement.Q<Label>(k_BackButtonLabelName);
			AvatarImage     = VisualElement.Q<VisualElement>(k_AvatarImageName);
			BlockingOverlay = VisualElement.Q<VisualElement>(k_BlockingOverlayName);

			var  homeTabElement                 = VisualElement.Q<VisualElement>(k_HomeTabElementName);
			var  galleryTabElement              = VisualElement.Q<VisualElement>(k_GalleryTabElementName);
			var  modelDetailsTabElement         = VisualElement.Q<VisualElement>(k_ModelDetailsTabElementName);
			var  myStudioTabElement             = VisualElement.Q<VisualElement>(k_MyStudioTabElementName);
			var  setDetailsTabElement           = VisualElement.Q<VisualElement>(k_LEGOSetDetailsElementName);
			var  setsTabElement                 = VisualElement.Q<VisualElement>(k_LEGOSetsTabElementName);
			// Captured before UpdateSignedInElement can overwrite the inline background, so the
			// fallback is the picture the tree starts with.
			_originalAvatarTexture = AvatarImage.resolvedStyle.backgroundImage.texture;

			HomeTab                = homeTabFactory.Create(homeTabElement);
			GalleryTab             = galleryTabFactory.Create(galleryTabElement);
			MyStudioAndMyLikesTab  = myStudioAndLikesTabFactory.Create(myStudioTabElement);
			ModelDetailsTab        = modelDetailsTabFactory.Create(modelDetailsTabElement);
			LEGOSetDetailsTab   = setDetailsTabFactory.Create(setDetailsTabElement);
			LEGOSetsTab            = setsTabFactory.Create(setsTabElement);
			// A new observable starts at false, and the next line pushes that value into the
			// toggle without raising a ChangeEvent.
			DisplayOnStart		   = new ObservableValue<bool>();

			DisplayOnStartToggle.SetValueWithoutNotify(DisplayOnStart.Value);
			// Observable-to-toggle half of the two-way sync; the toggle-to-observable half is
			// registered further down.
			DisplayOnStart.ValueChanged += HandleDisplayOnStartOnValueChanged;
			
			TabView = new TabViewComponent<HomeScreenTab>(null, InactiveTabClass, ActiveTabButtonClass);
			// Home is the only tab added with startsVisible.
			TabView.AddTab(HomeScreenTab.Home, HomeTabButton, homeTabElement, startsVisible: true);
			TabView.AddTab(HomeScreenTab.Gallery, GalleryTabButton, galleryTabElement);
			TabView.AddTab(HomeScreenTab.MyStudioAndMyLikes, MyStudioTabButton, myStudioTabElement);
			// The model details tab and the set details tab are registered with no button, so
			// switching to them goes through TabView from code.
			TabView.AddTab(HomeScreenTab.ModelDetails, null, modelDetailsTabElement);
			TabView.AddTab(HomeScreenTab.LEGOSetDetails, null, setDetailsTabElement);
			TabView.AddTab(HomeScreenTab.LEGOSets, LEGOSetsTabButton, setsTabElement);

			// Each handler only raises the matching public event. With no subscribers the
			// null-conditional invoke does nothing.
			SignInButton.clicked  += OnPressSignInButton;
			SignOutButton.clicked += OnPressSignOuButton;
			NewButton.clicked     += OnPressNewButton;
			OpenButton.clicked    += OnPressOpenButton;
			HelpButton.clicked    += OnPressHelpButton;
			ForumButton.clicked   += OnPressForumButton;
			TutorialButton.clicked += OnPressTutorialButton;
			BackButton.clicked    += OnPressBackButton;
			FeedbackButton.clicked += OnFeedbackButtonPressed;
			// Toggle-to-observable half of the sync. Writing DisplayOnStart.Value triggers
			// HandleDisplayOnStartOnValueChanged, which sets the toggle without notifying, so the
			// pair does not loop.
			DisplayOnStartToggle.RegisterCallback<ChangeEvent<bool>>(HandleDisplayOnStartToggleValueChanged);

			// The logo is a plain VisualElement with no clicked event, so it listens for
			// ClickEvent. The cursor manipulator shows the link cursor over it.
			StudioLogoImage.RegisterCallback<ClickEvent>(OnPressStudioLogoImage);
			StudioLogoImage.AddManipulator(
				new CursorManipulator(MouseCursorManager.MouseState.Link, false));

			// New and Open are the only tooltips that advertise a shortcut, matching the two
			// shortcuts that HandleKeyboardShortcut routes to button handlers. New also carries
			// the help link.
			NewButton.AddManipulator(new 
				TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.New, customHelpUri: k_HelpLinkCreateNew));
			OpenButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.Open, customHelpUri: null));
			GalleryTabButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			MyStudioTabButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			LEGOSetsTabButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			HelpButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			ForumButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			TutorialButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null)); 
			SignInButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null));
			SignOutButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null));
			FeedbackButton.AddManipulator(new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.None, customHelpUri: null));

			// Advertises CloseCurrentTab, which HandleKeyboardShortcut turns into
			// CloseButtonPressed rather than BackButtonPressed.
			_backButtonTooltip = new TooltipManipulator(tooltipService, shortcut: KeyboardShortcutItemT.CloseCurrentTab, customHelpUri: null);
			BackButton.AddManipulator(_backButtonTooltip);

			// Brings the feedback button, the sign-in area and the back button in line with the
			// current field values before any property is set.
			UpdateFeedbackButtonElement();
			UpdateSignedInElement();
			UpdateBackButtonElement();
		}

		/// <summary>
		/// The feedback button is displayed only while _isEarlyAccess is true.
		/// </summary>
		private void UpdateFeedbackButtonElement()
		{
			FeedbackButton.style.display = _isEarlyAccess ? DisplayStyle.Flex : DisplayStyle.None;
		}

		/// <summary>
		/// TabView is disposed before the base cleanup runs.
		/// </summary>
		protected override void HandleViewRootDestroyed()
		{
			TabView.Dispose();
			base.HandleViewRootDestroyed();
		}

        private void OnPressSignInButton()       => SignInButtonPressed?.Invoke();
		private void OnPressSignOuButton()       => SignOutButtonPressed?.Invoke();
		private void OnPressNewButton()          => NewButtonPressed?.Invoke();
		private void OnPressOpenButton()         => OpenButtonPressed?.Invoke();
		private void OnPressHelpButton()         => HelpButtonPressed?.Invoke();
		private void OnPressForumButton()        => ForumButtonPressed?.Invoke();
		private void OnPressTutorialButton()     => TutorialButtonPressed?.Invoke();
		private void OnFeedbackButtonPressed()   => FeedbackButtonPressed?.Invoke();
		private void OnPressBackButton()         => BackButtonPressed?.Invoke();

		private void OnPressStudioLogoImage(ClickEvent evt) => StudioLogoImagePressed?.Invoke();

		/// <summary>
		/// Back navigation raises the same event as the back button, so subscribers cannot tell the
		/// two apart.
		/// </summary>
		public override void HandleBackNavigation()    => BackButtonPressed?.Invoke();
		public override void HandleForwardNavigation() => ForwardButtonPressed?.Invoke();

		/// <summary>
		/// Returns true when the shortcut is consumed. New and Open raise the same events as their
		/// buttons, and CloseCurrentTab raises CloseButtonPressed. Any other shortcut returns false
		/// to report it unhandled.
		/// </summary>
		public override bool HandleKeyboardShortcut(KeyboardShortcutItemT shortcut)
		{
			switch (shortcut)
			{
				case KeyboardShortcutItemT.New:
					OnPressNewButton();
					return true;
				case KeyboardShortcutItemT.Open:
					OnPressOpenButton();
					return true;
				case KeyboardShortcutItemT.CloseCurrentTab:
					CloseButtonPressed?.Invoke();
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Mirrors observable changes into the toggle without notifying, so
		/// HandleDisplayOnStartToggleValueChanged does not fire again.
		/// </summary>
		private void HandleDisplayOnStartOnValueChanged(bool oldValue, bool newValue)
		{
			DisplayOnStartToggle.SetValueWithoutNotify(newValue);
		}

		/// <summary>
		/// Copies the toggle's value into DisplayOnStart, which echoes it back through
		/// HandleDisplayOnStartOnValueChanged.
		/// </summary>
		private void HandleDisplayOnStartToggleValueChanged(ChangeEvent<bool> evt)
		{
			DisplayOnStart.Value = DisplayOnStartToggle.value;
		}

		/// <summary>
		/// Signed in shows the account block and hides the sign-in button; signed out does the
		/// reverse. Username and avatar are written only when signed in, so after sign-out the old
		/// values stay in the hidden block.
		/// </summary>
		private void UpdateSignedInElement()
		{
			bool isSignedIn = SignedInUser.HasValue;
			SignedInElement.style.display = new StyleEnum<DisplayStyle>(isSignedIn ? DisplayStyle.Flex : DisplayStyle.None);
			SignInButton.style.display = new StyleEnum<DisplayStyle>(isSignedIn ? DisplayStyle.None : DisplayStyle.Flex);
			if (isSignedIn)
			{
				UsernameLabel.text    = SignedInUser.Value.Username;
				Texture2D avatar = SignedInUser.Value.Avatar;
				// Unity's bool conversion treats both a null texture and a destroyed texture as
				// missing. In either case the captured original avatar is shown instead.
				if (!avatar)
				{
					avatar = _originalAvatarTexture;
				}
				AvatarImage.style.backgroundImage = new StyleBackground(avatar);
			}
		}
		/// <summary>
		/// Makes the logo's early-access class follow _isEarlyAccess.
		/// </summary>
		private void UpdateLogo()
		{
			StudioLogoImage.SetContainsClass(StudioEarlyAccessLogoClassName, _isEarlyAccess);
		}

		/// <summary>
		/// Example: with mode None the back button is hidden and the welcome label shows the
		/// first-launch text when _isFirstLaunch is true. With CloseScreen the button reads "Back
		/// to Building" and its tooltip is enabled. With any other mode it reads "Back" and the
		/// tooltip is disabled.
		/// </summary>
		private void UpdateBackButtonElement()
		{
			bool isCloseButton = _backButtonMode != HomeScreenBackButtonMode.None;
			BackButton.style.display = new StyleEnum<DisplayStyle>(isCloseButton ? DisplayStyle.Flex : DisplayStyle.None);
			WelcomeLabel.style.display = new StyleEnum<DisplayStyle>(isCloseButton ? DisplayStyle.None : DisplayStyle.Flex);
			_backButtonTooltip.Enabled = _backButtonMode == HomeScreenBackButtonMode.CloseScreen;
			if (isCloseButton)
			{
				BackButtonLabel.text = _backButtonMode == HomeScreenBackButtonMode.CloseScreen ? BackButtonTextCloseScreen : BackButtonTextLastTab;
			}
			else
			{
				// The welcome text is refreshed only in None mode, since the label is hidden in
				// every other mode.
				WelcomeLabel.text = _isFirstLaunch ? WelcomeTextFirstLaunch : WelcomeText;
			}
		}
	}
}
