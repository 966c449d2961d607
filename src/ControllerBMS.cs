/*
 * Shows cross-promotion and interstitial banners from a scene object named "BMS" and counts app
 * launches. When initialisation runs, the launch count goes up by one and the next Update makes a
 * single interstitial check, gated by the BMS flag, the launch threshold and the FTUE state.
 * Banners reach the screen in one of two ways. ShowBMSOverlay records the banner type in a static
 * on Screen_BMSOverlay and then opens that overlay. ShowBannerOnCanvas drives the BMS directly: it
 * mutes game audio, counts impressions per banner in PlayerPrefs and reports show and close
 * analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using ZBMS;
using Banner = ZBMS.Banner;
using GameSparks.RT;

public class ControllerBMS : MonoBehaviour, InitialisationProxy.ITarget
{
	private const string LOG_TAG = "[ControllerBMS] ";
	
	/// <summary>
	/// Launch counter kept in PlayerPrefs under SAVE_KEY_LAUNCH_COUNT, starting at 0 when no value
	/// is saved.
	/// </summary>
	private PrinoLix.PlayerPrefsValue<int> _appLaunchCount = new PrinoLix.PlayerPrefsValue<int>(SAVE_KEY_LAUNCH_COUNT, PlayerPrefs.GetInt, PlayerPrefs.SetInt, 0);
	
	private const string SAVE_KEY_LAUNCH_COUNT = "PBM_LC";
	/// <summary>
	/// Prefix joined to each banner id, giving one saved impression counter per banner id.
	/// </summary>
	private const string SAVE_KEY_BANNER_ID_COUNT_PREFIX = "CBMS_BIDC_";
	
	#region Locale
	/// <summary>
	/// Keys are lowercased language names from LocalisationFacade; values are the locale codes
	/// handed to the BMS, so "hi" shares the English banners.
	/// </summary>
	private static Dictionary<string, string> _sLocalesDict = new Dictionary<string, string>()
	{
		{ "de", "de" },
		{ "en", "en" },
		{ "es", "es" },
		{ "fr", "fr" },
		{ "hi", "en" },
		{ "it", "it" },
		{ "ja", "ja" },
		{ "ko", "ko" },
		{ "ptbr", "br" },
		{ "ru", "ru" },
		{ "tr", "tr" },
		{ "zhhans", "zh" },
		{ "zhhant", "tzh" }
	};
	/// <summary>
	/// Lowercases the current language before the lookup, e.g. "zhHans" becomes "zhhans" and maps
	/// to "zh"; any language not in the table, such as "pt", falls back to "en".
	/// </summary>
	private static string _pCurrentLocale
	{
		get
		{
			string languageLower = LocalisationFacade.Instance.language.ToLower();
			if (_sLocalesDict.ContainsKey(languageLower))
			{
				return _sLocalesDict[languageLower];
			}
			return "en";
		}
	}
	#endregion
	
	#region Singleton
	// Singleton
	public static ControllerBMS _pInstance { get; private set; }
	
	/// <summary>
	/// A second instance destroys only this component, not its GameObject, and keeps the first one
	/// registered.
	/// </summary>
	private void Awake()
	{
		if (_pInstance != null)
		{
			Debug.LogError("[ControllerBMS] Instance already exists");
			Destroy(this);
			return;
		}
		_pInstance = this;
	}
	private void OnDestroy()
	{
		// The check stops a destroyed duplicate from clearing the live instance.
		if (_pInstance == this)
		{
			_pInstance = null;
		}
	}
	#endregion
	
	#region Logic Props
	private bool _pIsBMSEnabled
	{
		get
		{
			return GameData._pInstance != null && GameData._pInstance._pIsBMSEnabled;
		}
	}
	
	/// <summary>
	/// Reads and writes go through the PlayerPrefs-backed value, and the setter assigns only when
	/// the value actually changes.
	/// </summary>
	private int _pAppLaunchCount
	{
		get
		{
			return _appLaunchCount._pValue;
		}
		set
		{
			if (_appLaunchCount._pValue != value)
			{
				_appLaunchCount._pValue = value;
			}
		}
	}
	/// <summary>
	/// Launch number from which the roulette may appear; Init increments before the check, so with
	/// 3 the first two launches are skipped and the third shows it.
	/// </summary>
	[SerializeField]
	private int _interstitialRouletteOnLaunchNum;
	private bool _pWantShowInterstitialRoulette
	{
		get
		{
			// The FTUE controller has to have initialised and have no FTUE running; an
			// uninitialised FTUE blocks the roulette.
			return
					_pIsBMSEnabled
					&& _pAppLaunchCount >= _interstitialRouletteOnLaunchNum
					&& (ControllerFtue._pHasInitialised && !ControllerFtue._pFtueActive)
					;
		}
	}
	/// <summary>
	/// Set on the first check, whatever its result, so the roulette is considered at most once per
	/// instance.
	/// </summary>
	private bool _hasDoneInterstitialRouletteCheck;
	/// <summary>
	/// Set by Init, so Update cannot run the check before the launch count has been incremented.
	/// </summary>
	private bool _canDoInterstitialRouletteCheck;
	#endregion
	
	#region Loop
	private void Update()
	{
		if (_initState != InitialisationState.FINISHED)
		{
			return;
		}
		// The check runs in Update after initialisation has finished, not inside Init itself.
		if (!_hasDoneInterstitialRouletteCheck && _canDoInterstitialRouletteCheck)
		{
			CheckShowInterstitialRoulette();
		}
	}
	#endregion
	
	#region More Games
	public void ShowMoreGames(System.Action onContinue)
	{
		// When the cross-promo banner is not ready, onContinue is called at once so the caller's
		// flow carries on.
		if (!IsBannerReady(Banner.Type.CROSS_PROMO))
		{
			Debug.LogWarning("[ControllerBMS] ShowMoreGames: Not ready");
			if (onContinue != null)
			{
				onContinue();
			}
			return;
		}
		ShowBMSOverlay(ZBMS.Banner.Type.CROSS_PROMO, onContinue);
	}
	// ZBMS
	public void ShowBannerOnCanvas(Banner.Type bannerType, Canvas canvas, System.Action onContinue)
	{
		Debug.Log("[ControllerBMS] ShowBannerOnCanvas: " + bannerType);
		
		// The BMS is looked up by name on every call rather than cached.
		BMS bmsInstance = SceneObjectReference.FindComponent<BMS>("BMS");
		if (bmsInstance == null)
		{
			Debug.LogError("[ControllerBMS] No BMS");
			if (onContinue != null)
			{
				onContinue();
			}
			return;
		}
		
		if (SoundVolumeHandler._pInstance != null)
		{
			Debug.Log("[ControllerBMS] ShowBannerOnCanvas: Muting game audio");
			float musicLevel;
			float soundLevel;
			SoundVolumeHandler._pInstance.GetVolumeSliderValues(out musicLevel, out soundLevel);
			// Hijack soundEnabled variable in order to restore the appropriate state on close
			bmsInstance.soundEnabled = soundLevel > 0f;
			// The mute is requested with this controller as the key and released with the same key
			// in the close callback.
			SoundVolumeHandler._pInstance.RequestMute(this);
		}
		
		// These locals are captured by the three callbacks below: onShow fills the ids and the
		// count, onClick sets wasClicked, and onClose reports all of them.
		string analyticsBannerId = null;
		string analyticsAdvertiser = null;
		string analyticsCampaign = null;
		int timesShown = 0;
		bool wasClicked = false;
		
		// The locale has to be set before Show so the banner uses the mapped language code.
		bmsInstance.locale = _pCurrentLocale;
		bmsInstance.Show(
			bannerType,
			canvas,
			delegate
			{
				Debug.Log("[ControllerBMS] ShowBannerOnCanvas: OnClose");
				
				if (SoundVolumeHandler._pInstance != null)
				{
					Debug.Log("[ControllerBMS] ShowBannerOnCanvas: OnClose: Restoring game audio");
					SoundVolumeHandler._pInstance.RequestUnmute(this);
				}
				
				// Sends "click" if the banner was clicked at any point before it closed; if it
				// closed without firing onShow, the ids are null and timesShown is 0.
				AnalyticsManager.OnCrossPromoPressed(analyticsBannerId, bannerType.ToString(), analyticsCampaign, analyticsAdvertiser, timesShown, wasClicked ? "click" : "close");
				
				if (onContinue != null)
				{
					onContinue();
				}
			},
			delegate(string bannerId, string advertiser, string campaign)
			{
				Debug.Log("[ControllerBMS] ShowBannerOnCanvas: OnShow: " + bannerId + ", " + advertiser + ", " + campaign);
				
				analyticsBannerId = bannerId;
				analyticsAdvertiser = advertiser;
				analyticsCampaign = campaign;
				
				string timesShownSaveKey = SAVE_KEY_BANNER_ID_COUNT_PREFIX + bannerId;
				// Adds one to the saved count, e.g. a stored 4 gives 5, while a first impression
				// gives 1; the new value is then written back.
				if (UnityEngine.PlayerPrefs.HasKey(timesShownSaveKey))
				{
					timesShown = UnityEngine.PlayerPrefs.GetInt(timesShownSaveKey) + 1;
				}
				else
				{
					timesShown = 1;
				}
				UnityEngine.PlayerPrefs.SetInt(timesShownSaveKey, timesShown);
				// Saved at once so the count survives if the app is killed while the banner is up.
				UnityEngine.PlayerPrefs.Save();
				
				AnalyticsManager.OnCrossPromoShown(analyticsBannerId, bannerType.ToString(), analyticsCampaign, analyticsAdvertiser, timesShown);
			},
			delegate(string bannerId, string advertiser, string campaign)
			{
				Debug.Log("[ControllerBMS] ShowBannerOnCanvas: OnClick: " + bannerId + ", " + advertiser + ", " + campaign);
				
				wasClicked = true;
			}
			);
	}
	#endregion
	#region Init
	void InitialisationProxy.ITarget.OnStartInitialising()
	{
		// Init runs synchronously, so the state moves from INITIALISING to FINISHED within this
		// call.
		_initState = InitialisationState.INITIALISING;
		Init();
		_initState = InitialisationState.FINISHED;
	}
	
	private void Init()
	{
		Debug.Log("[ControllerBMS] Init");
		
		// Goes up once per initialisation, which makes it a per-launch count.
		_pAppLaunchCount++;
		
		_canDoInterstitialRouletteCheck = true;
	}
	#endregion
	InitialisationState InitialisationProxy.ITarget._pInitialisationState
	{
		get
		{
			return _initState;
		}
		set
		{
			_initState = value;
		}
	}
	InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
	{
		return _initState;
	}
	private InitialisationState _initState;
	
	#region Interstitial
	private void CheckShowInterstitialRoulette()
	{
		// Both guards repeat the ones in Update so the method stays harmless if it is called from
		// elsewhere.
		if (_hasDoneInterstitialRouletteCheck)
		{
			return;
		}
		if (!_canDoInterstitialRouletteCheck)
		{
			return;
		}
		// Marked done before the conditions are checked, so a banner that is not ready is not
		// retried on later frames.
		_hasDoneInterstitialRouletteCheck = true;
		
		Debug.Log("[ControllerBMS] CheckShowInterstitialRoulette");
		if (_pWantShowInterstitialRoulette)
		{
			if (IsBannerReady(Banner.Type.INTERSTITIAL))
			{
				ShowInterstitialRoulette();
			}
			else
			{
				Debug.LogError("[ControllerBMS] CheckShowInterstitialRoulette: Not ready");
			}
		}
	}
	private void ShowInterstitialRoulette()
	{
		ShowBMSOverlay(Banner.Type.INTERSTITIAL, null);
	}
	/// <summary>
	/// If an overlay is already up, the request is dropped: silently for the same type, with an
	/// error for another type, and with a warning while the old overlay is tweening out.
	/// </summary>
	private void ShowBMSOverlay(Banner.Type bannerType, System.Action onContinue)
	{
		Debug.Log("[ControllerBMS] ShowBMSOverlay: " + bannerType);
		
		if (Screen_BMSOverlay._pInstance._pIsShowing)
		{
			Banner.Type currentBannerType = Screen_BMSOverlay._pBMSBannerType;
			bool isExiting = Screen_BMSOverlay._pInstance._pIsTweening && Screen_BMSOverlay._pInstance._pCurrentTweenType == ScreenBase.ScreenTweenType.TweenOut;
			if (currentBannerType != bannerType || isExiting)
			{
				if (isExiting)
				{
					Debug.LogWarning("[ControllerBMS] ShowBMSOverlay: Still exiting previous overlay: " + currentBannerType);
					// Just ignore this banner, don't delay/queue
					return;
				}
				else if (currentBannerType != bannerType)
				{
					Debug.LogError("[ControllerBMS] ShowBMSOverlay: Still showing previous overlay: " + currentBannerType);
				}
			}
			return;
		}
		
		// The overlay screen reads this static banner type, so it has to be set before
		// ShowPopupOverlay.
		Screen_BMSOverlay._pBMSBannerType = bannerType;
		Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_BMSOverlay._pInstance, null, onContinue);
	}
	#endregion
	/// <summary>
	/// Returns false when the scene has no BMS object, so callers fall through to their not-ready
	/// paths.
	/// </summary>
	private bool IsBannerReady(Banner.Type bannerType)
	{
		BMS bms = SceneObjectReference.FindComponent<BMS>("BMS");
		if (bms == null)
		{
			Debug.Log("[ControllerBMS] IsBannerReady: Failed to find BMS instance");
			return false;
		}
		else
		{
			return bms.IsReadyToShow(bannerType);
		}
	}
}
