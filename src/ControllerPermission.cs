using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ControllerPermission : MirevexMonoSingleton<ControllerPermission>
{
	private const string DEBUG_LOG_PREFIX = "[ControllerPermission] ";


	private const string SAVE_PREFS_GIVEN_PERMISSION = "CP_SPGP";
	private const string SAVE_PREFS_SHOWN_POPUP = "CP_SPSP";
	private const int NOMMIE_LEVEL_TRIGGER = 10;

	// The rate prompt (every platform): asked once, when the HUD is on top, after the player reaches
	// NOMMIE_LEVEL_TRIGGER; having fun leads to the rate question, rating opens the store page and the
	// thanks pay RATE_THANKS_GEMS.
	private const string SAVE_PREFS_RATE_ASKED = "CP_SPRA";
	private const string URL_STORE_ANDROID = "https://play.google.com/store/apps/details?id={0}";
	private const ulong RATE_THANKS_GEMS = 5;
	private ScreenRateApp.eContent? _rateContentToShow;


	public bool _pIsIOS
	{
		get
		{
#if UNITY_IOS
			return ((Application.platform == RuntimePlatform.IPhonePlayer));
#else
			return false;
#endif
		}
	}


	private bool _displayPromptWhenPossible = false;
	private bool _hasShownPermissionPopup = false;
	private bool _hasGivenPermission = false;
	private bool _isPausingForAd = false;


	protected override void Awake()
	{
		base.Awake();

		ScreenRateApp._OnHavingFunAnswered += OnRateHavingFunAnswered;
		ScreenRateApp._OnRateAnswered += OnRateAnswered;
		ScreenRateApp._OnAcceptedThanks += OnRateAcceptedThanks;

		if (_pIsIOS == false)
			return;


		ScreenRateApp._OnHavingFunAnswered += OnHavingFunAnswered;
		Screen_TermsOfService._OnAcceptedAds += OnAcceptAdsPressed;


		HandleSessionStart();
	}

	private void Update()
	{
		UpdateRatePrompt();

		if (_pIsIOS == false)
			return;


		// Early exit
		if (_hasGivenPermission == true)
			return;

		if (_hasShownPermissionPopup == true)
			return;


		// Display prompt when possible
		if ((ControllerLevel._pHighestMonsterIndexSeen + 1) >= NOMMIE_LEVEL_TRIGGER)
		{
			_displayPromptWhenPossible = true;
		}


		if (_displayPromptWhenPossible == true)
		{
			if (ScreenInRoom._pInstance != null)
			{
				if (Facades<ScreenFacade>.Instance.IsScreenOnTop(ScreenInRoom._pInstance) == true)
				{
					if (ScreenBaseProject<Screen_NotificationPermission>._pInstance != null)
					{
						Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenBaseProject<Screen_NotificationPermission>._pInstance);

						_hasShownPermissionPopup = true;
						_displayPromptWhenPossible = false;
					}
				}
			}
		}
	}

	private void UpdateRatePrompt()
	{
		if (PlayerPrefs.GetInt(SAVE_PREFS_RATE_ASKED, 0) == 0 && ControllerLevel._pInstance != null && (ControllerLevel._pHighestMonsterIndexSeen + 1) >= NOMMIE_LEVEL_TRIGGER)
		{
			_rateContentToShow = ScreenRateApp.eContent.HAVING_FUN;
		}

		// The next question waits until the last one has closed and the HUD is back on top.
		if (_rateContentToShow != null && ScreenInRoom._pInstance != null && Facades<ScreenFacade>.Instance.IsScreenOnTop(ScreenInRoom._pInstance))
		{
			ScreenRateApp.Show(_rateContentToShow.Value);
			PlayerPrefs.SetInt(SAVE_PREFS_RATE_ASKED, 1);
			_rateContentToShow = null;
		}
	}

	private void OnRateHavingFunAnswered(bool aHavingFun)
	{
		if (aHavingFun)
			_rateContentToShow = ScreenRateApp.eContent.RATE;
	}

	private void OnRateAnswered(bool aRate)
	{
		if (aRate == false)
			return;

		Application.OpenURL(URL_STORE_ANDROID.Replace("{0}", LocalisationFacade.Instance?.GetString("ANDROID_RATE_APP_BUNDLE_ID")));
		_rateContentToShow = ScreenRateApp.eContent.THANK;
	}

	private void OnRateAcceptedThanks()
	{
		ControllerCurrency.GemsAdd(RATE_THANKS_GEMS, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
		ScreenRateApp._instance?.CreateUIRewards(ScreenInRoom.eUIRewardType.GEMS, (int)RATE_THANKS_GEMS, false);
	}

	private void OnHavingFunAnswered(bool aHavingFun)
	{
		if (_pIsIOS == false)
			return;


		if (aHavingFun == true)
		{
			_displayPromptWhenPossible = true;
		}
	}

	private void OnAcceptAdsPressed()
	{
		if (_pIsIOS == false)
			return;
	}

	public void SetPermission(bool hasPermission)
	{
		if (_pIsIOS == false)
			return;


		_hasGivenPermission = hasPermission;

		if(_hasGivenPermission == true)
		{
			ProjectNotifications.CheckRequestNotificationPermission();
		}
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();

		ScreenRateApp._OnHavingFunAnswered -= OnRateHavingFunAnswered;
		ScreenRateApp._OnRateAnswered -= OnRateAnswered;
		ScreenRateApp._OnAcceptedThanks -= OnRateAcceptedThanks;

		if (_pIsIOS == false)
			return;


		ScreenRateApp._OnHavingFunAnswered -= OnHavingFunAnswered;
		Screen_TermsOfService._OnAcceptedAds -= OnAcceptAdsPressed;
	}


	private void HandleSessionStart()
	{
		if (_pIsIOS == false)
			return;


		_hasGivenPermission = (PlayerPrefs.GetInt(SAVE_PREFS_GIVEN_PERMISSION, 0) == 1);
		_hasShownPermissionPopup = (PlayerPrefs.GetInt(SAVE_PREFS_SHOWN_POPUP, 0) == 1);
	}

	private void PrepareForSessionEnd()
	{
		if (_pIsIOS == false)
			return;


		PlayerPrefs.SetInt(SAVE_PREFS_GIVEN_PERMISSION, (_hasGivenPermission == true ? 1 : 0));
		PlayerPrefs.SetInt(SAVE_PREFS_SHOWN_POPUP, (_hasShownPermissionPopup == true ? 1 : 0));
		PlayerPrefs.Save();
	}

	private void OnApplicationPause(bool aPauseState)
	{
		if (_pIsIOS == false)
			return;


		if (aPauseState == false)
		{
			if (_isPausingForAd == false)
				HandleSessionStart();
		}
		else
		{
			if ((PrinoLix.Ads.AdFacade._pInstance != null) && (PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd == true))
			{
				_isPausingForAd = true;
			}
			else
			{
				_isPausingForAd = false;
				PrepareForSessionEnd();
			}
		}
	}

	public void OnApplicationQuit()
	{
		if (_pIsIOS == false)
			return;


		PrepareForSessionEnd();
	}
}
