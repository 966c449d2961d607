/*
 * Fronts one or more IAdSystem components found under this object. It sends prepare, show, hide
 * and error calls for interstitials, banners and reward videos to the first active system that
 * supports each type. Initialisation runs through ITarget: OnStartInitialising calls Init, which
 * loads the saved user age and personalised-ad consent from PlayerPrefs, collects the active
 * systems, pushes both settings to them and waits for every system's Initialise before making the
 * optional prepare-on-init requests. The static age and consent properties save each change and
 * pass it to the live instance. A single flag blocks a second full-screen ad until the first one's
 * continue callback runs.
 */
using System;
using System.Collections.Generic;
using InitialisationProxy;
using UnityEngine;

namespace PrinoLix.Ads {
public class AdFacade : MonoBehaviour, ITarget {
	private const string LOG_TAG = "[AdFacade] ";
	/// <summary>
	/// PlayerPrefs keys; changing them orphans values already saved on devices.
	/// </summary>
	private const string SAVE_KEY_USER_AGE = "AF_UA";
	private const string SAVE_KEY_PERSONALIZED_AD_CONSENT = "AF_PAC";

	//================================================================================
	// Events

	public static event Action<EAdType> _OnAdTypeShown;

	//================================================================================
	// Inspector data

	[SerializeField] private bool _prepareInterstitialOnInit;
	/// <summary>
	/// These prepare-on-init flags are acted on only after every active system has finished
	/// initialising.
	/// </summary>
	[SerializeField] private bool _prepareBannerOnInit;
	[SerializeField] private bool _prepareRewardVideoOnInit;

	/// <summary>
	/// When set, a reward only counts if the reward video stayed open at least
	/// _rewardVideoTimeMinSeconds, measured in real time from the ShowAd call.
	/// </summary>
	[SerializeField] private bool _useRewardVideoTimer;
	[SerializeField] private float _rewardVideoTimeMinSeconds;

	//================================================================================
	// Variables

	private static int? _userAge;
	/// <summary>
	/// Like _userAge, null means no answer is stored; both are filled from PlayerPrefs only in
	/// Init.
	/// </summary>
	private static bool? _hasPersonalizedAdsConsent;
	/// <summary>
	/// Filled by FindActiveSystems in Init and null until then; list order decides which system
	/// wins for an ad type.
	/// </summary>
	private List<IAdSystem> _activeSystems;

	/// <summary>
	/// Single-entry cache holding only the last ad type looked up and its system, so lookups that
	/// alternate between types rescan the list each time.
	/// </summary>
	private EAdType _cachedAdType;
	private IAdSystem _cachedAdSystem;

	/// <summary>
	/// True from just before a system is asked to show an interstitial or reward video until its
	/// continue callback runs or the show call fails; banners never set it.
	/// </summary>
	private bool _isShowingFullScreenAd;

	private InitialisationState _initState;

	//================================================================================
	// Properties

	public static AdFacade _pInstance { get; private set; }

	/// <summary>
	/// Support checks use the same first-match lookup as showing, so they describe the system that
	/// would actually be used.
	/// </summary>
	public bool _pSupportsInterstitial { get { return (ChooseSystemForAdType(EAdType.INTERSTITIAL) != null); } }
	public bool _pSupportsBanner { get { return (ChooseSystemForAdType(EAdType.BANNER) != null); } }
	public bool _pSupportsRewardVideo { get { return (ChooseSystemForAdType(EAdType.REWARD_VIDEO) != null); } }

	/// <summary>
	/// Ready and showing come from the chosen system's GetAdState via AdSystemExtensions; false
	/// when no system supports the type.
	/// </summary>
	public bool _pInterstitialReady {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.INTERSTITIAL);
			return ((adSystem != null) && adSystem.IsInterstitialReady());
		}
	}

	public bool _pBannerReady {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.BANNER);
			return ((adSystem != null) && adSystem.IsBannerReady());
		}
	}

	public bool _pRewardVideoReady {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.REWARD_VIDEO);
			return ((adSystem != null) && adSystem.IsRewardVideoReady());
		}
	}

	public bool _pInterstitialShowing {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.INTERSTITIAL);
			return ((adSystem != null) && adSystem.IsInterstitialShowing());
		}
	}

	public bool _pBannerShowing {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.BANNER);
			return ((adSystem != null) && adSystem.IsBannerShowing());
		}
	}

	public bool _pRewardVideoShowing {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.REWARD_VIDEO);
			return ((adSystem != null) && adSystem.IsRewardVideoShowing());
		}
	}

	public bool _pIsShowingFullScreenAd { get { return _isShowingFullScreenAd; } }

	/// <summary>
	/// Null when no system supports the type, and also when the chosen system reports no network.
	/// </summary>
	public string _pInterstitialNetwork {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.INTERSTITIAL);
			return (adSystem != null) ? adSystem.GetInterstitialAdNetwork() : null;
		}
	}

	public string _pBannerNetwork {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.BANNER);
			return (adSystem != null) ? adSystem.GetBannerAdNetwork() : null;
		}
	}

	public string _pRewardVideoNetwork {
		get {
			var adSystem = ChooseSystemForAdType(EAdType.REWARD_VIDEO);
			return (adSystem != null) ? adSystem.GetRewardVideoAdNetwork() : null;
		}
	}

	public static bool _pHasUserAge { get { return _userAge.HasValue; } }

	public static int _pUserAge {
		// -1 when no age is stored; check _pHasUserAge to tell that apart from a real value.
		get { return _userAge.HasValue ? _userAge.Value : -1; }
		set {
			// Saved to PlayerPrefs first; the instance forwards it only once Init has filled
			// _activeSystems, otherwise Init loads and applies the saved value later.
			_userAge = value;
			SaveUserAge();
			if (_pInstance != null) {
				_pInstance.SetUserAge();
			}
		}
	}

	public static bool _pHasPersonalizedAdConsentAnswer { get { return _hasPersonalizedAdsConsent.HasValue; } }

	public static bool _pHasPersonalizedAdConsent {
		// An unanswered question reads as no consent.
		get { return _hasPersonalizedAdsConsent.HasValue ? _hasPersonalizedAdsConsent.Value : false; }
		set {
			_hasPersonalizedAdsConsent = value;
			SavePersonalizedAdConsent();
			if (_pInstance != null) {
				_pInstance.SetPersonalizedAdConsent();
			}
		}
	}

	//================================================================================
	// MonoBehaviour Methods

	private void Awake() {
		// A second facade destroys its own game object; OnDestroy's equality check keeps that from
		// clearing the first instance's reference.
		if (_pInstance != null) {
			Debug.LogError(LOG_TAG + "Instance already exists");
			UnityEngine.Object.Destroy(gameObject);
			return;
		}

		_pInstance = this;
	}

	private void OnDestroy() {
		if (_pInstance == this) {
			_pInstance = null;
		}
	}

	//================================================================================
	// Public

	public void PrepareInterstitial() {
		PrepareAd(EAdType.INTERSTITIAL);
	}

	public void PrepareBanner() {
		PrepareAd(EAdType.BANNER);
	}

	public void PrepareRewardVideo() {
		PrepareAd(EAdType.REWARD_VIDEO);
	}

	public bool ShowInterstitial(Action onShown, Action onClick, Action onContinue) {
		// Refuses while another interstitial or reward video is open; otherwise returns whether
		// the system accepted the request.
		if (_isShowingFullScreenAd) {
			Debug.LogError(LOG_TAG + "Cannot show interstitial ad while showing another full-screen ad");
			return false;
		}

		return ShowAd(EAdType.INTERSTITIAL, onShown, onClick, onContinue, null);
	}

	public bool ShowBanner(Action onShown, Action onClick) {
		// Banners are not full-screen, so they can be shown while a full-screen ad is open.
		return ShowAd(EAdType.BANNER, onShown, onClick, null, null);
	}

	public void HideBanner() {
		var adSystem = ChooseSystemForAdType(EAdType.BANNER);
		if (adSystem == null) {
			Debug.LogError(LOG_TAG + "Ad type '" + EAdType.BANNER + "' is not supported");
			return;
		}

		adSystem.HideBanner();
	}

	public bool ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete) {
		if (_isShowingFullScreenAd) {
			Debug.LogError(LOG_TAG + "Cannot show reward video ad while showing another full-screen ad");
			return false;
		}

		return ShowAd(EAdType.REWARD_VIDEO, onShown, onClick, onContinue, onComplete);
	}

	public void NotifyInterstitialError() {
		// Only meaningful while a full-screen ad is open; passes the error to the chosen system
		// but does not clear the full-screen flag itself.
		if (!_isShowingFullScreenAd) {
			Debug.LogError(LOG_TAG + "NotifyInterstitialError: Not showing full-screen ad");
			return;
		}

		NotifyAdError(EAdType.INTERSTITIAL);
	}

	public void NotifyRewardVideoError() {
		if (!_isShowingFullScreenAd) {
			Debug.LogError(LOG_TAG + "NotifyRewardVideoError: Not showing full-screen ad");
			return;
		}

		NotifyAdError(EAdType.REWARD_VIDEO);
	}

	//================================================================================
	// Private

	private void Init(Action onComplete) {
		Debug.Log(LOG_TAG + "Init");
		LoadUserAge();
		LoadPersonalizedAdConsent();
		// FindActiveSystems must run before SetUserAge and SetPersonalizedAdConsent, which return
		// early while _activeSystems is null.
		FindActiveSystems();

		SetUserAge();
		SetPersonalizedAdConsent();

		// The completion callback makes the prepare-on-init requests and then reports Init
		// finished.
		JobCounter jobCounter = new JobCounter(() => {
			if (_prepareInterstitialOnInit) {
				PrepareInterstitial();
			}

			if (_prepareBannerOnInit) {
				PrepareBanner();
			}

			if (_prepareRewardVideoOnInit) {
				PrepareRewardVideo();
			}

			onComplete?.Invoke();
		});

		// Each BeginJob is matched by one EndJob: this outer pair brackets the loop and
		// AddDebugMenu, and each system's job ends through its callback, or right away when
		// Initialise returns false. Example: with one asynchronous system and one returning false
		// there are three BeginJob calls; two end synchronously and the last EndJob comes from the
		// asynchronous system's callback.
		jobCounter.BeginJob();
		for (int i = 0; i < _activeSystems.Count; ++i) {
			if (_activeSystems[i] == null) {
				continue;
			}

			jobCounter.BeginJob();
			bool initStarted = _activeSystems[i].Initialise(jobCounter.EndJob);
			if (!initStarted) {
				jobCounter.EndJob();
			}
		}

		AddDebugMenu();
		jobCounter.EndJob();
	}

	private static void LoadUserAge() {
		if (PlayerPrefs.HasKey(SAVE_KEY_USER_AGE)) {
			_userAge = PlayerPrefs.GetInt(SAVE_KEY_USER_AGE);
		} else {
			_userAge = null;
		}
	}

	private static void SaveUserAge() {
		if (_userAge.HasValue) {
			PlayerPrefs.SetInt(SAVE_KEY_USER_AGE, _userAge.Value);
		} else {
			// Storing null removes the key, so a later LoadUserAge yields no age rather than a
			// default.
			PlayerPrefs.DeleteKey(SAVE_KEY_USER_AGE);
		}

		// Written to disk on every change.
		PlayerPrefs.Save();
	}

	private void SetUserAge() {
		if (!_userAge.HasValue || (_activeSystems == null)) {
			return;
		}

		int userAge = _userAge.Value;
		for (int i = 0; i < _activeSystems.Count; ++i) {
			if (_activeSystems[i] != null) {
				_activeSystems[i].SetUserAge(userAge);
			}
		}
	}

	private static void LoadPersonalizedAdConsent() {
		if (PlayerPrefs.HasKey(SAVE_KEY_PERSONALIZED_AD_CONSENT)) {
			// Any non-zero stored int reads as consent; SavePersonalizedAdConsent writes 1 or 0.
			_hasPersonalizedAdsConsent = (PlayerPrefs.GetInt(SAVE_KEY_PERSONALIZED_AD_CONSENT) != 0);
		} else {
			_hasPersonalizedAdsConsent = null;
		}
	}

	private static void SavePersonalizedAdConsent() {
		if (_hasPersonalizedAdsConsent.HasValue) {
			PlayerPrefs.SetInt(SAVE_KEY_PERSONALIZED_AD_CONSENT, (_hasPersonalizedAdsConsent.Value ? 1 : 0));
		} else {
			PlayerPrefs.DeleteKey(SAVE_KEY_PERSONALIZED_AD_CONSENT);
		}

		PlayerPrefs.Save();
	}

	private void SetPersonalizedAdConsent() {
		if (!_hasPersonalizedAdsConsent.HasValue || (_activeSystems == null)) {
			return;
		}

		bool personalizedAdConsent = _hasPersonalizedAdsConsent.Value;
		for (int i = 0; i < _activeSystems.Count; ++i) {
			if (_activeSystems[i] != null) {
				_activeSystems[i].SetPersonalizedAdConsent(personalizedAdConsent);
			}
		}
	}

	private void FindActiveSystems() {
		Debug.Log(LOG_TAG + "FindActiveSystems");
		// With includeInactive false, components on inactive objects are not collected.
		var systems = GetComponentsInChildren(typeof(IAdSystem), false);
		_activeSystems = new List<IAdSystem>();
		for (int i = 0; i < systems.Length; ++i) {
			IAdSystem system = (IAdSystem) systems[i];
			if (system._pWantActive) {
				_activeSystems.Add(system);
				continue;
			}

			// De-activate systems that do not want to be active
			systems[i].gameObject.SetActive(false);
		}

		Debug.Log(LOG_TAG + "Active system count: " + _activeSystems.Count);
	}

	/// <summary>
	/// Returns the first active system, in collection order, whose SupportsAdType is true, or null.
	/// Example: with A supporting banners only and B supporting all types, INTERSTITIAL skips A and
	/// returns B, which is then cached. A null result is stored but never served from the cache, so
	/// unsupported types rescan every time. Relies on Init having filled _activeSystems.
	/// </summary>
	private IAdSystem ChooseSystemForAdType(EAdType adType, bool clearCache = false) {
		if (!clearCache && (adType == _cachedAdType) && (_cachedAdSystem != null)) {
			return _cachedAdSystem;
		}

		IAdSystem result = null;
		for (int i = 0; ((i < _activeSystems.Count) && (result == null)); ++i) {
			if ((_activeSystems[i] != null) && _activeSystems[i].SupportsAdType(adType)) {
				result = _activeSystems[i];
			}
		}

		_cachedAdType = adType;
		_cachedAdSystem = result;
		return result;
	}

	private void PrepareAd(EAdType adType) {
		var adSystem = ChooseSystemForAdType(adType);
		if (adSystem == null) {
			Debug.LogError(LOG_TAG + "Ad type '" + adType + "' is not supported");
			return;
		}

		bool result = false;
		switch (adType) {
			case EAdType.INTERSTITIAL:
				result = adSystem.PrepareInterstitial();
				break;
			case EAdType.BANNER:
				result = adSystem.PrepareBanner();
				break;
			case EAdType.REWARD_VIDEO:
				result = adSystem.PrepareRewardVideo();
				break;
			default:
				Debug.LogError(LOG_TAG + "Unexpected ad type '" + adType + "'");
				break;
		}

		// Covers both a system refusing and an unexpected ad type, which leaves result false.
		if (!result) {
			Debug.LogError(LOG_TAG + "There was a problem preparing ad of type '" + adType + "'");
			return;
		}
	}

	private bool ShowAd(EAdType adType, Action onShown, Action onClick, Action onContinue, Action onComplete) {
		var adSystem = ChooseSystemForAdType(adType);
		if (adSystem == null) {
			Debug.LogError(LOG_TAG + "Ad type '" + adType + "' is not supported");
			return false;
		}

		bool result = false;
		switch (adType) {
			case EAdType.INTERSTITIAL:
				// Delegate += appends, so the caller's onShown runs before the facade's handler; a
				// null caller delegate becomes the handler alone.
				onShown += OnInterstitialShown;
				// The flag is raised before the system is called, so it is already set if the
				// system reports shown or closed synchronously; a refused show clears it straight
				// away.
				OnBeginFullScreenAd();
				onContinue += OnEndFullScreenAd;
				result = adSystem.ShowInterstitial(onShown, onClick, onContinue);
				if (!result) {
					OnEndFullScreenAd();
				}
				break;
			case EAdType.BANNER:
				result = adSystem.ShowBanner(onShown, onClick);
				break;
			case EAdType.REWARD_VIDEO:
				// Wrapping happens before OnEndFullScreenAd is appended, so on close the timer
				// check and the caller's continue run first, then the flag clears.
				if (_useRewardVideoTimer) {
					InitRewardVideoTimer(ref onContinue, ref onComplete);
				}

				onShown += OnRewardVideoShown;
				OnBeginFullScreenAd();
				onContinue += OnEndFullScreenAd;
				result = adSystem.ShowRewardVideo(onShown, onClick, onContinue, onComplete);
				if (!result) {
					OnEndFullScreenAd();
				}
				break;
			default:
				Debug.LogError(LOG_TAG + "Unexpected ad type '" + adType + "'");
				break;
		}

		if (!result) {
			Debug.LogError(LOG_TAG + "There was a problem showing ad of type '" + adType + "'");
			return false;
		}

		return true;
	}

	private void OnBeginFullScreenAd() {
		Debug.Log(LOG_TAG + "OnBeginFullScreenAd");
		_isShowingFullScreenAd = true;
	}

	private void OnEndFullScreenAd() {
		Debug.Log(LOG_TAG + "OnEndFullScreenAd");
		_isShowingFullScreenAd = false;
	}

	private void OnInterstitialShown() {
		_OnAdTypeShown?.Invoke(EAdType.INTERSTITIAL);
	}

	private void OnRewardVideoShown() {
		_OnAdTypeShown?.Invoke(EAdType.REWARD_VIDEO);
	}

	/// <summary>
	/// Moves the caller's onComplete into the continue path, so the system gets no completion
	/// callback and the reward fires on close only if enough real time has passed since ShowAd.
	/// Example: with a 15 second minimum, closing after 10 seconds skips onComplete; closing after
	/// 20 seconds runs onComplete, then the caller's onContinue.
	/// </summary>
	private void InitRewardVideoTimer(ref Action onContinue, ref Action onComplete) {
		// Time.realtimeSinceStartup ignores Time.timeScale, so pausing the game does not stretch
		// the measured time.
		float shownAtTime = Time.realtimeSinceStartup;

		Action origOnContinue = onContinue;
		Action origOnComplete = onComplete;

		onContinue = () => {
			CheckRewardVideoTimer(shownAtTime, origOnComplete);
			origOnContinue?.Invoke();
		};
		onComplete = null;
	}

	private void CheckRewardVideoTimer(float shownAtTime, Action onComplete) {
		if ((Time.realtimeSinceStartup - shownAtTime) < _rewardVideoTimeMinSeconds) {
			return;
		}

		onComplete?.Invoke();
	}

	private void NotifyAdError(EAdType adType) {
		var adSystem = ChooseSystemForAdType(adType);
		if (adSystem == null) {
			Debug.LogError(LOG_TAG + "Ad type '" + adType + "' is not supported");
			return;
		}

		switch (adType) {
			case EAdType.INTERSTITIAL:
				adSystem.OnInterstitialError();
				break;
			case EAdType.REWARD_VIDEO:
				adSystem.OnRewardVideoError();
				break;
			// Banners have no error path to forward.
			case EAdType.BANNER:
				break;
			default:
				Debug.LogError(LOG_TAG + "Unexpected ad type '" + adType + "'");
				break;
		}
	}

	/// <summary>
	/// Only systems that return a menu get a button.
	/// </summary>
	private void AddDebugMenu() {
		MirevexDebugMenu rootMenu = new MirevexDebugMenu("AdFacade");
		for (int i = 0; i < _activeSystems.Count; ++i) {
			if (_activeSystems[i] == null) {
				continue;
			}

			var systemMenu = _activeSystems[i].CreateDebugMenu();
			if (systemMenu != null) {
				rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, systemMenu));
			}
		}

		MirevexDebugMenuManager.RegisterRootDebugMenu(rootMenu);
	}

	//================================================================================
	// InitialisationProxy.ITarget

	InitialisationState ITarget._pInitialisationState {
		get => _initState;
		set => _initState = value;
	}

	/// <summary>
	/// Init can complete inside this call if no system starts asynchronous work, in which case the
	/// state is already FINISHED on return.
	/// </summary>
	void ITarget.OnStartInitialising() {
		_initState = InitialisationState.INITIALISING;

		Init(() => {
			_initState = InitialisationState.FINISHED;
		});
	}

	/// <summary>
	/// Polled by the proxy; reports the state that Init's completion sets.
	/// </summary>
	InitialisationState ITarget.OnUpdateInitialising() {
		return _initState;
	}
}
}
