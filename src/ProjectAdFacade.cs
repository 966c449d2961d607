/*
 * Controls when interstitial and rewarded video ads may show, putting a small set of countdown
 * timers and checks around the calls into AdFacade. Update counts the timers down in unscaled
 * time, and any timer above zero blocks interstitials. The timers are saved when the app pauses or
 * quits outside an ad, and they are restored or reset on resume and at initialisation, depending
 * on how long the app was away. The rewarded path lines up AdFacade's onContinue and onComplete
 * callbacks, which can arrive in either order, into a single result for the caller. A fallback
 * timer covers the case where onContinue never arrives after the player comes back from an ad. The
 * class also sets the user's age and ad-consent values.
 */
using UnityEngine;
using System;

using PrinoLix;
using PrinoLix.Ads;

public class ProjectAdFacade : MonoBehaviour, InitialisationProxy.ITarget
{
	private const string LOG_TAG = "[ProjectAdFacade] ";
	
	/// <summary>
	/// Turns on the on-screen timer readout drawn in OnGUI.
	/// </summary>
	public static bool _renderDebugInfo = false;
	
	// Singleton
	public static ProjectAdFacade _pInstance { get; private set; }
	
	private const string SAVE_KEY_LAST_TIME = "PAF_LD";
	private const string SAVE_KEY_TIMER_MAIN = "PAF_TM";
	private const string SAVE_KEY_TIMER_SESH = "PAF_TS";
	private const string SAVE_KEY_TIMER_WATCHED = "PAF_TW";
	private const string SAVE_KEY_PLAYER_AGE = "PAF_PA";
	
	/// <summary>
	/// Without a known age the player counts as a child; otherwise the age must be above
	/// CHILD_AGE_MAX_ROW, e.g. 15 gives false and 16 gives true.
	/// </summary>
	public static bool _pIsPlayerAdultAge
	{
		get
		{
			if (!AdFacade._pHasUserAge)
			{
				return false;
			}
			
			// UK, US
			if (AdFacade._pUserAge <= CHILD_AGE_MAX_US)
			{
				return false;
			}
			
			// ROW (GDPR)
			if (AdFacade._pUserAge <= CHILD_AGE_MAX_ROW)
			{
				return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Permission is asked only of adults; SetAge turns personalised consent off for everyone else.
	/// </summary>
	public static bool _pShouldAskAdPermission
	{
		get
		{
			return _pIsPlayerAdultAge;
		}
	}
	
	private const int CHILD_AGE_MAX_US = 12;
	private const int CHILD_AGE_MAX_ROW = 15;
	// UK and/or US = 12
	// ROW = 15
	
	#region Loop
	private bool _isInitialized;
	
	/// <summary>
	/// True while the app is paused because a full-screen ad is on screen, so resume logic can tell
	/// an ad return from a real session break.
	/// </summary>
	private bool _isPausingForAd;
	
	/// <summary>
	/// Interstitial cooldown restarted with each interstitial request; counts down only after the
	/// other three timers have run out.
	/// </summary>
	private float _interstitialTimerMain = 0f;
	/// <summary>
	/// Delay at the start of a fresh session, taken from the startup config value.
	/// </summary>
	private float _interstitialTimerSessionStartDelay = 0f;
	/// <summary>
	/// Delay after a rewarded video ends, set by OnAdWatchedByChoice.
	/// </summary>
	private float _interstitialTimerWatchedAdByChoiceDelay = 0f;
	/// <summary>
	/// Delay after resuming within the session threshold; it is set only when the restored start
	/// delay has already run out, and it is never saved.
	/// </summary>
	private float _interstitialTimerSessionResumeTimer = 0f;
	
	/// <summary>
	/// True from the start of a rewarded request until its onContinue arrives or the fallback gives
	/// up; while it is set, new reward requests are refused.
	/// </summary>
	private bool _isWaitingForOnContinue;
	/// <summary>
	/// onContinue that arrived before onComplete; it is held for the rest of the frame so a late
	/// onComplete can still grant the reward.
	/// </summary>
	private System.Action<bool> _delayedOnContinue;
	
	[SerializeField]
	private float _fallbackOnContinueTimeSecs;
	private float _waitingForOnContinueTimer;
	
	private bool _pInterstitialAdsBlocked
	{
		get
		{
			// While GameData reports interstitials as locked they stay blocked whatever the timers
			// say; with no GameData, only the timers decide.
			if (GameData._pInstance != null && !GameData._pInstance._pAdInterstitialsUnlocked)
			{
				return true;
			}
			return _interstitialTimerMain > 0f
				|| _interstitialTimerSessionStartDelay > 0f
				|| _interstitialTimerWatchedAdByChoiceDelay > 0f
				|| _interstitialTimerSessionResumeTimer > 0f
					;
		}
	}
	private void Awake()
	{
		if (_pInstance != null)
		{
			Destroy(this);
			return;
		}
		_pInstance = this;
	}
	private void OnDestroy()
	{
		if (_pInstance == this)
		{
			_pInstance = null;
		}
	}
	private void Update()
	{
		if (_isInitialized)
		{
			// Unscaled time keeps the cooldowns running while the game's time scale is changed or
			// paused.
			UpdateInterstitialAdTimer(Time.unscaledDeltaTime);
		}
		
		if (_isWaitingForOnContinue)
		{
			// The fallback counts down only while above zero; a pause for an ad sets it to zero,
			// so it stays idle until the app resumes.
			if (_waitingForOnContinueTimer > 0f)
			{
				_waitingForOnContinueTimer -= Time.deltaTime;
				CheckHandleMissingOnContinue();
			}
		}
		// Runs after the ad callbacks of this frame, so onComplete gets until the next Update to
		// turn a delayed onContinue into a reward before it is answered with false.
		if (_delayedOnContinue != null)
		{
			Debug.Log("[ProjectAdFacade] Update: Stop delaying onContinue, no reward given");
			// The field is cleared before the call so a new request made from the callback is not
			// refused as still pending.
			System.Action<bool> delayedOnContinue = _delayedOnContinue;
			_delayedOnContinue = null;
			delayedOnContinue(false);
		}
	}
	
	public bool _debugShouldAskAdPermission = true;
	
	private void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			if (_isPausingForAd)
			{
				// Delegate handling
				if (_isWaitingForOnContinue)
				{
					// The fallback starts only once the app is back in focus, so time spent in the
					// ad does not count against onContinue.
					_waitingForOnContinueTimer = _fallbackOnContinueTimeSecs;
					CheckHandleMissingOnContinue();
				}
				_isPausingForAd = false;
			}
			else
			{
				// A resume that was not for an ad goes through the session restore logic.
				PrepareForNewSession();
			}
		}
		else
		{
			// A pause caused by a full-screen ad is not treated as the end of a session, so the
			// timers are not saved.
			_isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
			if (_isPausingForAd)
			{
				_waitingForOnContinueTimer = 0f;
			}
			else
			{
				PrepareForSessionEnd();
			}
		}
	}
	public void OnApplicationQuit()
	{
		PrepareForSessionEnd();
	}
	#endregion
	
	#region Interstitials
	/// <summary>
	/// Checks run in order: initialisation, then the timers and unlock, then feature permission;
	/// each refusal calls onContinue and returns false.
	/// </summary>
	public bool ShowInterstitial(System.Action onShown, System.Action onContinue)
	{
		if (!_isInitialized)
		{
			Debug.LogError("[ProjectAdFacade] ShowInterstitial: Not initialized");
			if (onContinue != null)
			{
				onContinue();
			}
			return false;
		}
		
		if (_pInterstitialAdsBlocked)
		{
			Debug.Log("[ProjectAdFacade] ShowInterstitial: Interstitial ads blocked by LOGIC");
			if (onContinue != null)
			{
				onContinue();
			}
			return false;
		}
		if (!GameFeaturePermissions.CheckPermission(eFeature.ADDS_INTERSITIALS))
		{
			Debug.Log("[ProjectAdFacade] ShowInterstitial: Interstitial ads blocked by FTUE");
			if (onContinue != null)
			{
				onContinue();
			}
			return false;
		}
		
		// The cooldown restarts before AdFacade is asked, so it also runs when AdFacade does not
		// show an ad.
		StartInterstitialTimer();
		
		// The delegates are combined with the caller's, which also works when the caller passed
		// null.
		onShown += delegate
		{
			SoundVolumeHandler._pInstance.RequestMute(this);
		};
		onContinue += delegate
		{
			SoundVolumeHandler._pInstance.RequestUnmute(this);
		};
		
		return AdFacade._pInstance.ShowInterstitial(onShown, null, onContinue);
	}
	
	public void DelayNextInterstitial()
	{
		Debug.Log("[ProjectAdFacade] DelayNextInterstitial");
		StartInterstitialTimer();
	}
	
	#endregion
	
	#region Reward Video
	
	/// <summary>
	/// Shows no matter what the interstitial timers say, but every onContinue starts the
	/// watched-by-choice delay through OnAdWatchedByChoice.
	/// </summary>
	private bool ShowRewardVideo(System.Action onShown, System.Action onClick, System.Action onContinue, System.Action onComplete)
	{
		Debug.Log("[ProjectAdFacade] ShowRewardVideo");
		
		if (!_isInitialized)
		{
			Debug.LogError("[ProjectAdFacade] ShowRewardVideo: Not initialized");
			if (onContinue != null)
			{
				onContinue();
			}
			return false;
		}
		
		onContinue += OnAdWatchedByChoice;
		onShown += delegate
		{
			SoundVolumeHandler._pInstance.RequestMute(this);
		};
		onContinue += delegate
		{
			SoundVolumeHandler._pInstance.RequestUnmute(this);
		};
		

		return AdFacade._pInstance.ShowRewardVideo(onShown, onClick, onContinue, onComplete);
	}
	/// <summary>
	/// With onComplete first, giveRewardOnContinue is set and onContinue answers true. With
	/// onContinue first, the callback is held in _delayedOnContinue, and onComplete before the next
	/// Update answers true. The rewarded analytics event is sent from onComplete, or from the true
	/// answer when doRewardedAnalyticsOnContinue is set.
	/// </summary>
	public void ShowRewardVideo(System.Action<bool> onContinue, string analyticsAdPlacement, string analyticsAdLocation, string analyticsAdSubplacement = null, bool doRewardedAnalyticsOnContinue = false)
	{
		bool giveRewardOnContinue = false;
		bool isDelayingOnContinue = false;
		
		// A second request while one is pending is answered false and does not show.
		if (_isWaitingForOnContinue)
		{
			Debug.LogError("[ProjectAdFacade] ShowRewardVideo: The previous reward ad is still being processed (fallback)");
			if (onContinue != null)
			{
				onContinue(false);
			}
			return;
		}
		if (_delayedOnContinue != null)
		{
			Debug.LogError("[ProjectAdFacade] ShowRewardVideo: The previous reward ad is still being processed (delayed)");
			if (onContinue != null)
			{
				onContinue(false);
			}
			return;
		}
		
		// Set before showing so a second request arriving through the callbacks is refused.
		_isWaitingForOnContinue = true;
		if (!ShowRewardVideo(
				delegate
				{
					Debug.Log("[ProjectAdFacade] ShowRewardVideo: onShown");
					AnalyticsManager.OnRewardVideoWatched(analyticsAdPlacement, analyticsAdLocation, analyticsAdSubplacement);
				},
				delegate
				{
					Debug.Log("[ProjectAdFacade] ShowRewardVideo: onClick");
				},
				delegate
				{
					Debug.Log("[ProjectAdFacade] ShowRewardVideo: onContinue @ " + Time.frameCount);
					if (_isWaitingForOnContinue)
					{
						Debug.Log("[ProjectAdFacade] ShowRewardVideo: Cancelling _isWaitingForOnContinue");
						_isWaitingForOnContinue = false;
					}
					if (giveRewardOnContinue)
					{
						Debug.Log("[ProjectAdFacade] ShowRewardVideo: Giving reward on continue");
						onContinue(true);
						if (doRewardedAnalyticsOnContinue)
						{
							AnalyticsManager.OnRewardVideoRewarded(analyticsAdPlacement, analyticsAdLocation, analyticsAdSubplacement);
						}
					}
					else
					{
						Debug.Log("[ProjectAdFacade] ShowRewardVideo: Delaying onContinue");
						_delayedOnContinue = onContinue;
						isDelayingOnContinue = true;
					}
				},
				delegate
				{
					Debug.Log("[ProjectAdFacade] ShowRewardVideo: onComplete @ " + Time.frameCount);
					if (GameBoard._pInstance != null)
					{
						GameBoard._pInstance._pAdsWatched++;
					}
					
					if (!doRewardedAnalyticsOnContinue)
					{
						AnalyticsManager.OnRewardVideoRewarded(analyticsAdPlacement, analyticsAdLocation, analyticsAdSubplacement);
					}

					// The identity check makes sure the held callback is this request's one and
					// has not already been answered false by Update.
					if (isDelayingOnContinue && _delayedOnContinue == onContinue)
					{
						Debug.Log("[ProjectAdFacade] ShowRewardVideo: Giving reward while delaying onContinue");
						_delayedOnContinue = null;
						onContinue(true);
						if (doRewardedAnalyticsOnContinue)
						{
							AnalyticsManager.OnRewardVideoRewarded(analyticsAdPlacement, analyticsAdLocation, analyticsAdSubplacement);
						}
					}
					else
					{
						Debug.Log("[ProjectAdFacade] ShowRewardVideo: Will give reward on continue");
						giveRewardOnContinue = true;
					}
				})
				)
		{
			// AdFacade declined the show, so nothing is pending any more.
			_isWaitingForOnContinue = false;
			// The caller is still answered: no reward.
			if (onContinue != null)
			{
				onContinue(false);
			}
		}
	}
	private void CheckHandleMissingOnContinue()
	{
		// Called after the fallback timer changes; once it reaches zero with onContinue still
		// missing, AdFacade is told about a reward video error and the pending flag is cleared.
		if (_isWaitingForOnContinue)
		{
			if (_waitingForOnContinueTimer <= 0f)
			{
				Debug.Log("[ProjectAdFacade] CheckHandleMissingOnContinue: Handling missing onContinue");
				_isWaitingForOnContinue = false;
				AdFacade._pInstance.NotifyRewardVideoError();
			}
		}
	}
	
	/// <summary>
	/// Relies on GameData being present.
	/// </summary>
	public void OnAdWatchedByChoice()
	{
		_interstitialTimerWatchedAdByChoiceDelay = GameData._pInstance._pAddsRewardVideoForcedDelay;
	}
	#endregion
	#region External
	public void ShowMoreGames(System.Action onContinue)
	{
		if (ControllerBMS._pInstance == null)
		{
			return;
		}
		ControllerBMS._pInstance.ShowMoreGames(onContinue);
	}
	public static void SetAge(int age)
	{
		Debug.Log("[ProjectAdFacade] SetAge: " + age);
		AdFacade._pUserAge = age;
		// Any age that does not count as adult forces personalised consent to false.
		if (!_pShouldAskAdPermission)
		{
			SetAdPermission(false);
		}
	}
	
	public static void SetAdPermission(bool hasPermission)
	{
		Debug.Log("[ProjectAdFacade] SetAdPermission: " + hasPermission);
		// Stores the consent for the ad layer and passes the same choice to analytics.
		AdFacade._pHasPersonalizedAdConsent = hasPermission;
		MelsaliaAnalyticsGlobals.OnUserChoseDataUsage(hasPermission);
	}
	#endregion
	#region Init
	private void Init()
	{
		// Timers are restored or reset before _isInitialized is set, so Update never counts down
		// values that are not ready.
		PrepareForNewSession();
		_isInitialized = true;
	}
	
	private void StartInterstitialTimer()
	{
		_interstitialTimerMain = GameData._pInstance._pAddsForcedTimer;
	}
	/// <summary>
	/// Only the first timer still running counts down on a frame. For example, with start 2, main
	/// 30 and dt 0.5, only start drops to 1.5. A timer that crosses zero lets the frame's full dt
	/// reach the later ones, and only main is clamped at zero.
	/// </summary>
	private void UpdateInterstitialAdTimer(float dt)
	{
		if (_interstitialTimerSessionStartDelay > 0f)
		{
			_interstitialTimerSessionStartDelay -= dt;
			if (_interstitialTimerSessionStartDelay > 0f)
			{
				return;
			}
		}
		if (_interstitialTimerSessionResumeTimer > 0f)
		{
			_interstitialTimerSessionResumeTimer -= dt;
			if (_interstitialTimerSessionResumeTimer > 0f)
			{
				return;
			}
		}
		if (_interstitialTimerWatchedAdByChoiceDelay > 0f)
		{
			_interstitialTimerWatchedAdByChoiceDelay -= dt;
			if (_interstitialTimerWatchedAdByChoiceDelay > 0f)
			{
				return;
			}
		}
		if (_interstitialTimerMain > 0f)
		{
			_interstitialTimerMain -= dt;
			if (_interstitialTimerMain < 0f)
			{
				_interstitialTimerMain = 0f;
			}
		}
	}
	/// <summary>
	/// The resume timer is not saved; PrepareForNewSession rebuilds it from config.
	/// </summary>
	private void PrepareForSessionEnd()
	{
		// Last-active time is saved as text and read back with DateTime.TryParse, so both sides
		// use the current culture's format.
		DateTime nowTime = PrinoLix.InternetTime._pFallbackNow;
		string lastTimeAsString = nowTime.ToString();
		PlayerPrefs.SetString(SAVE_KEY_LAST_TIME, lastTimeAsString);
		PlayerPrefs.SetFloat(SAVE_KEY_TIMER_MAIN, _interstitialTimerMain);
		PlayerPrefs.SetFloat(SAVE_KEY_TIMER_SESH, _interstitialTimerSessionStartDelay);
		PlayerPrefs.SetFloat(SAVE_KEY_TIMER_WATCHED, _interstitialTimerWatchedAdByChoiceDelay);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// With no saved time, an unreadable one or a gap at or over the threshold, the main and start
	/// timers take their config values and the other two are zeroed; GameData must exist.
	/// </summary>
	private void PrepareForNewSession()
	{
		if (PlayerPrefs.HasKey(SAVE_KEY_LAST_TIME))
		{
			DateTime nowTime = PrinoLix.InternetTime._pFallbackNow;
			string lastTimeAsString = PlayerPrefs.GetString(SAVE_KEY_LAST_TIME);
			DateTime lastTime;
			// Gap under the threshold (for example 60 s left, threshold 300 s, back after 100 s)
			// restores the saved timers; a longer gap, unreadable or no saved time starts fresh.
			if (DateTime.TryParse(lastTimeAsString, out lastTime)
				&& (nowTime - lastTime).TotalSeconds < GameData._pInstance._pAddsNewSessionThreshold)
			{
				_interstitialTimerMain = PlayerPrefs.GetFloat(SAVE_KEY_TIMER_MAIN, 0f);
				_interstitialTimerSessionStartDelay = PlayerPrefs.GetFloat(SAVE_KEY_TIMER_SESH, 0f);
				_interstitialTimerWatchedAdByChoiceDelay = PlayerPrefs.GetFloat(SAVE_KEY_TIMER_WATCHED, 0f);
				// The resume delay applies only when no start delay is left, so the two do not add
				// up.
				if (_interstitialTimerSessionStartDelay <= 0f)
				{
					_interstitialTimerSessionResumeTimer = GameData._pInstance._pAddsSessionResumeTimer;
				}
				else
				{
					_interstitialTimerSessionResumeTimer = 0f;
				}
				return;
			}
		}
		_interstitialTimerMain = GameData._pInstance._pAddsForcedTimer;
		_interstitialTimerSessionStartDelay = GameData._pInstance._pAddsStartupForcedDelay;
		_interstitialTimerWatchedAdByChoiceDelay = 0f;
		_interstitialTimerSessionResumeTimer = 0f;
	}
	#endregion
	
	#region Debug
	private void OnGUI()
	{
		if (!_renderDebugInfo)
		{
			return;
		}
		
		// Draws a column of 25-pixel boxes, 30% of the screen wide, 10 pixels from the right edge,
		// starting at mid-height.
		int w = (int)(Screen.width * 0.3f);
		Vector2 p = new Vector2(Screen.width - (w + 10.0f), Screen.height * 0.5f);
		
		GUI.Box(new Rect((int)p.x, (int)p.y, w, 25), "INTERST AD TIMERS");
		p.y += 25;
		GUI.Box(new Rect((int)p.x, (int)p.y, w, 25), "Main: " + _interstitialTimerMain.ToString("F2"));
		p.y += 25;
		GUI.Box(new Rect((int)p.x, (int)p.y, w, 25), "Start: " + _interstitialTimerSessionStartDelay.ToString("F2"));
		p.y += 25;
		GUI.Box(new Rect((int)p.x, (int)p.y, w, 25), "Reward: " + _interstitialTimerWatchedAdByChoiceDelay.ToString("F2"));
		p.y += 25;
		GUI.Box(new Rect((int)p.x, (int)p.y, w, 25), "Resume: " + _interstitialTimerSessionResumeTimer.ToString("F2"));
		p.y += 25;
	}
	#endregion
	#region InitialisationProxy.ITarget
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
	void InitialisationProxy.ITarget.OnStartInitialising()
	{
		// Init runs synchronously, so OnUpdateInitialising already reports FINISHED.
		_initState = InitialisationState.INITIALISING;
		Init();
		_initState = InitialisationState.FINISHED;
	}
	InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
	{
		return _initState;
	}
	private InitialisationState _initState;
	#endregion
}
