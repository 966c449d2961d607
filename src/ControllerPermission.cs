using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ControllerPermission : MirevexMonoSingleton<ControllerPermission>
{
	private const string DEBUG_LOG_PREFIX = "[ControllerPermission] ";


	private const string SAVE_PREFS_GIVEN_PERMISSION = "CP_SPGP";
	private const string SAVE_PREFS_SHOWN_POPUP = "CP_SPSP";
	private const int NOMMIE_LEVEL_TRIGGER = 10;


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


		if (_pIsIOS == false)
			return;


		ScreenRateApp._OnHavingFunAnswered += OnHavingFunAnswered;
		Screen_TermsOfService._OnAcceptedAds += OnAcceptAdsPressed;


		HandleSessionStart();
	}

	private void Update()
	{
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
