/*
 * Shows either a sign-in button or the logged-in user's name and avatar in the toolbar, and routes
 * sign-in and sign-out clicks to MenuHandler. Start wires the button clicks, subscribes to
 * LoginStateChangedSignal and draws the initial state. The signal only sets a flag, and the next
 * Update rebuilds the display, so several changes within one frame lead to one redraw. The avatar
 * loads asynchronously through the web texture cache. Each rebuild cancels any load still in
 * flight.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.StudioZenject.Signals;
using Zenject;
using UnityEngine;

public class Toolbar_LogIntoPriviNex : MonoBehaviour
{
	public delegate void VoidDelegate();

	public static Toolbar_LogIntoPriviNex Current;

	private PriviNexLoginDialogService _loginDialogService;

	private IPriviNexLoginService _loginService;

	private IMyCollectionPaletteService _myCollectionPaletteService;

	private IStudioAnalyticsService _studioAnalyticsService;

	private LazyInject<IStudioServerStatusAPI> _studioServerStatusAPI;

	private SignalBus _signalBus;

	private IWebCache<Texture2D> _textureCache;

	public Transform logIntoPriviNexTr;

	public Transform userNameTr;

	public SBButton m_Button_SignIn;

	public SBButton m_Button_SignOut;

	[SerializeField]
	private UILabel _usernameLabel;

	[SerializeField]
	private UITexture _avatarTexture;

	[SerializeField]
	private Texture2D _defaultAvatarTexture;

	/// <summary>
	/// Set by the login signal and consumed, then reset, in Update.
	/// </summary>
	private bool m_isNeedToUpdate;

	/// <summary>
	/// Source of the token for the avatar load in flight. It is replaced on each rebuild and is
	/// null while logged out.
	/// </summary>
	private CancellationTokenSource _updateAvatarCancellationToken;

	/// <summary>
	/// Invoked after the sign-in handler when anything is subscribed.
	/// </summary>
	public VoidDelegate OnShow;

	private void OnClickLogIntoPriviNex()
	{
		MenuHandler.Current.HandleLogIn(null);
		if (OnShow != null)
		{
			OnShow();
		}
	}

	private void OnClickLogOut()
	{
		if (MenuHandler.Current != null)
		{
			MenuHandler.Current.HandleLogOut(null);
		}
	}

	private void OnMenuItemSelected(SBMenuItem item)
	{
		if (MenuHandler.Current != null)
		{
			// The item text is trimmed before it is used as the menu command name.
			string text = item.OriginalText.Trim();
			MenuHandler.Current.handleMenuSelection(text, null, false);
		}
	}

	/// <summary>
	/// The previous avatar load is cancelled and disposed first. A download that finishes late then
	/// throws instead of overwriting the new state.
	/// </summary>
	private void UpdateLoginButton()
	{
		_updateAvatarCancellationToken?.Cancel();
		_updateAvatarCancellationToken?.Dispose();
		_updateAvatarCancellationToken = null;
		if (_loginService.IsLoggedIn)
		{
			_usernameLabel.text = _loginService.LoggedInUser.UserId;
			_updateAvatarCancellationToken = new CancellationTokenSource();
			CancellationToken token = _updateAvatarCancellationToken.Token;
			UpdateAvatar(token).Forget();
			logIntoPriviNexTr.gameObject.SetActive(false);
			userNameTr.gameObject.SetActive(true);
		}
		else
		{
			userNameTr.gameObject.SetActive(false);
			logIntoPriviNexTr.gameObject.SetActive(true);
			_avatarTexture.mainTexture = _defaultAvatarTexture;
		}
	}

	/// <summary>
	/// A null user or an empty ProfileUrl gives the default avatar. Otherwise the value is prefixed
	/// with "https:" before download. After the await, a cancelled token throws
	/// TaskCanceledException, which ends the task without touching the texture. A null texture
	/// falls back to the default.
	/// </summary>
	private async UniTaskVoid UpdateAvatar(CancellationToken token)
	{
		string url = _loginService.LoggedInUser?.ProfileUrl;
		if (string.IsNullOrEmpty(url))
		{
			_avatarTexture.mainTexture = _defaultAvatarTexture;
		}
		else
		{
			url = "https:" + url;
			Texture2D texture = await _textureCache.GetOrDownload(url);
			if (token.IsCancellationRequested)
			{
				throw new TaskCanceledException();
			}
			_avatarTexture.mainTexture = ((texture != null) ? texture : _defaultAvatarTexture);
		}
	}

	/// <summary>
	/// Polling the flag moves the rebuild out of the signal callback and onto the next frame.
	/// </summary>
	private void Update()
	{
		if (m_isNeedToUpdate)
		{
			m_isNeedToUpdate = false;
			UpdateLoginButton();
		}
	}

	private void OnLoginStateChanged(LoginStateChangedSignal signal)
	{
		m_isNeedToUpdate = true;
	}

	/// <summary>
	/// Stops listening for login changes and empties the texture cache.
	/// </summary>
	private void OnDestroy()
	{
		_signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		_textureCache.ClearCache();
	}

	private void Start()
	{
		EventDelegate.Add(m_Button_SignIn.onClick, OnClickLogIntoPriviNex);
		EventDelegate.Add(m_Button_SignOut.onClick, OnClickLogOut);
		_signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		Current = this;
		// Draws the display directly so it is correct before any login signal arrives.
		UpdateLoginButton();
	}

	[Inject]
	public void Init(IPriviNexLoginService loginService, PriviNexLoginDialogService loginDialogService, IStudioAnalyticsService studioAnalyticsService, LazyInject<IStudioServerStatusAPI> studioServerStatusAPI, IMyCollectionPaletteService myCollectionPaletteService, SignalBus signalBus, IWebCache<Texture2D> textureCache)
	{
		_loginService = loginService;
		_loginDialogService = loginDialogService;
		_studioAnalyticsService = studioAnalyticsService;
		_studioServerStatusAPI = studioServerStatusAPI;
		_myCollectionPaletteService = myCollectionPaletteService;
		_signalBus = signalBus;
		_textureCache = textureCache;
	}
}
