/*
 * Drives a popup that extends a speed boost timer, paid for by a rewarded video, by gems, or for
 * free once during a watch-ads tutorial. Unity calls Update every frame, and Update fades the
 * container in or out, sets button state from the current boost duration and internet status, and
 * counts down a delayed reward reveal. It then runs the banner animations, the timer fill and the
 * close hint. OnShowScreen resets all per-visit state before Update relies on it, and
 * OnClosePressed clears _showScreen so that Update fades the container out and ends the flow. The
 * _screenIsInteractable flag is shared by the video, gem and close handlers and is cleared while a
 * video, a reward reveal or the tutorial delay is in progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Zeptolab.BmsSDK.Integration.Api.Basic.Common;


using TMPro;

using System.Text;

using PrinoLix;
using PrinoLix.Ads;




/// <summary>
/// Keeps a static reference to the instance set in Awake and exposes open, close and free-reward
/// events as static actions that outside code can subscribe to.
/// </summary>
public class Screen_SpeedMultiplierBuff : ScreenBaseProject
{
	/// <summary>
	/// The type of analytics placement we send when media ads are shown.
	/// </summary>
	private const string ANALYTICS_AD_PLACEMENT = "speed_multiplier";

	/// <summary>
	/// The type of analytics location we send when media ads are shown.
	/// </summary>
	private const string ANALYTICS_AD_LOCATION = "main_screen";

	private const float SPEED_FILL_MOVE = 1f;

	private const string TXT_LOCALISATION_ID_ADD = "SPEEDBOOST_ADD_TEXT";

    [SerializeField] private float _rotateSpeed = 50f;

    [SerializeField] private GameObject _adFreeObj;
	[SerializeField] private GameObject _adWatchObj;

	[SerializeField] private RectTransform _raysPurple;
	[SerializeField] private RectTransform _pipWhiteBgPanel;

	[SerializeField] private CanvasGroup _containerCanvasGroup;
	[SerializeField] private CanvasGroup _btnGemsCanvasGroup;
	
	[SerializeField] private Animation _btnVideoAnim;
	[SerializeField] private Animation _btnGemsAnim;

	[SerializeField] private TMP_Text _addDurationText;
	[SerializeField] private TMP_Text _gemCountBtnText;

	[SerializeField] private TMP_Text _durationText;

	[SerializeField] private GameObject _duration1GameObject;
	[SerializeField] private GameObject _duration2GameObject;

	[SerializeField] private Image _imageTimerFill;
	/// <summary>
	/// _minFill and _maxFill bound the timer image fill, and UpdateTimer maps the normalised boost
	/// duration from 0..1 onto this range.
	/// </summary>
	[SerializeField] private float _minFill;
	[SerializeField] private float _maxFill;

	[SerializeField] private TextMeshProUGUI _txtRewardSmall;
	[SerializeField] private TextMeshProUGUI _txtRewardMed;
    [SerializeField] private TextMeshProUGUI[] _txtAddTime;

	[SerializeField] private RectTransform _transPrizeLarge;

	// Buttons
	[SerializeField] private UnityEngine.UI.Button _videoButton;
	[SerializeField] private UnityEngine.UI.Button _gemButton;
	[SerializeField] private CanvasGroup _videoButtonCanvas;
	[SerializeField] private CanvasGroup _gemButtonCanvas;

	[SerializeField] RectTransform _scaleableRect;

	[SerializeField] RectTransform _bannerTrans;
	[SerializeField] Image _bannerImage;
	[SerializeField] RectTransform _bannerTextTrans;
	[SerializeField] TMP_Text _bannerTextText;

	[SerializeField] TMP_Text _closeText;

	// Boost
	[SerializeField] RectTransform _boostRect;
	[SerializeField] Image _boostImage;
	[SerializeField] CanvasGroup _boostCanvasGroup;

	// Animations
	[SerializeField] AnimationCurve _bannerScaleAnim;
	[SerializeField] AnimationCurve _bannerAlphaAnim;
	
	[SerializeField] AnimationCurve _bannerTextScaleAnim;
	[SerializeField] AnimationCurve _bannerTextAlphaAnim;
	
	[SerializeField] AnimationCurve _boostScaleAnim;
	[SerializeField] AnimationCurve _boostAlphaAnim;
	
	[SerializeField] AnimationCurve _raysScaleAnim;
	[SerializeField] AnimationCurve _raysAlphaAnim;

	[SerializeField] private ClaimRewardSpeedBuff _claimReward;
	[SerializeField] private CanvasGroup _rewardCanvasGroupSmall;
	[SerializeField] private CanvasGroup _rewardCanvasGroupMedium;
	[SerializeField] private CanvasGroup _rewardCanvasGroupLarge;
	/// <summary>
	/// Alpha given to a reward group whose prize SpeedBoostController reports as claimed; unclaimed
	/// groups stay at full alpha.
	/// </summary>
	[SerializeField, Range(0, 1)] private float _rewardClaimedAlpha;
	
	/// <summary>
	/// Elapsed time of the intro animation; OnShowScreen starts it at -0.2 and UpdateAnimations
	/// clamps it to 0.._screenAnimLength, so the curves are sampled on a 0..1 scale.
	/// </summary>
	float _screenAnimTime = 0f;
	float _screenAnimLength = 1f;

	/// <summary>
	/// _fillAmountActual eases toward _fillAmountDesired each frame, so the fill bar animates
	/// instead of jumping.
	/// </summary>
	float _fillAmountActual;
	float _fillAmountDesired;

    /// <summary>
    /// True while the popup should be visible; false makes Update fade the container to zero and
    /// end the flow.
    /// </summary>
    bool _showScreen;

    /// <summary>
    /// Input lock checked by the video and close handlers and by the gem handler.
    /// </summary>
    bool _screenIsInteractable = true;

	/// <summary>
	/// Set when the watch-ads tutorial applies, so the next video press grants the boost without
	/// showing an ad.
	/// </summary>
	bool _giveRewardWithoutWatchingAd;

	private static Screen_SpeedMultiplierBuff _instance;
	public static Screen_SpeedMultiplierBuff _pInstance { get { return _instance; } }
	public eEventCurrencyType _pCurrentPaymentMethod { get { return _currentPaymentMethod; } }

    static bool _isBuffAdShowing;
    public static bool _pIsBuffAdShowing { get { return _isBuffAdShowing; } }

    bool _hasInternet;

    bool _canCloseScreen;

    /// <summary>
    /// True during the 1.8 second delay before ShowFtue; it blocks the video, gem, close, back and
    /// no-ad handlers.
    /// </summary>
    bool _isWaitingForFtue;

	/// <summary>
	/// Countdown before the reward panel requested by CreateUIRewards is revealed.
	/// </summary>
	float _showRewardDelay;
	bool _showReward;
	eRewardType _currentReward;
	double _currentRewardAmount;
	eEventCurrencyType _currentPaymentMethod;

	/// <summary>
	/// Becomes true once the container has fully faded in; OnClosePressed and the back button
	/// require it.
	/// </summary>
	bool _tapToClose;
    bool _hasRVNotReady;

	public static System.Action _OnSpeedBuffScreenOpened;
	public static System.Action _OnSpeedBuffScreenClosed;

	public static System.Action _OnFreeRewardGiven;

	public enum eRewardType
	{
		SMALL,
		MEDIUM,
		LARGE,
	}

	/// <summary>
	/// Registers the static instance and subscribes to the claim and prize-state events; OnDestroy
	/// removes both subscriptions so the static controller event keeps no reference to a destroyed
	/// screen.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_instance = this;

		if (_claimReward != null)
		{
			_claimReward._OnClaimed += OnClaimedReward;
		}

		SpeedBoostController._OnPrizeClaimedStateChanged += RefreshRewardClaimedAppearance;
    }

	protected override void Update ()
	{
		base.Update ();

        if (InternetReachabilityVerifier.Instance != null)
        {
            _hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
        }

        // The boost counts as full when its remaining seconds reach five times the per-pip
        // seconds; for example, with 600 seconds per pip, 3000 or more seconds blocks buying more.
        bool isGemShop = (SpeedBoostController._pSpeedBoostDuration >= (GameData._pInstance._pDoubleGoldSecondsPerPip * 5));

		// Show reward?
		if (_showReward == true)
		{
			// Counts down the delay set in CreateUIRewards, floored at zero; with the 2 second
			// delay at 60 fps this takes about 120 frames.
			_showRewardDelay = MathProject.Max(_showRewardDelay - Time.deltaTime, 0f);

			if (_showRewardDelay <= 0f)
			{
				_showReward = false;

				if (_claimReward != null)
				{					
					_claimReward.Show(_currentReward, _currentRewardAmount);
                    // Input stays locked while the reward panel is up; OnClaimedReward unlocks it
                    // when the panel reports a claim.
                    _screenIsInteractable = false;
                }
			}
		}

        // Interactable
        bool isInteractableAd;

        // The video button needs internet only when the regular watch-ad view is active and the
        // tutorial free reward is not pending; otherwise it starts enabled.
        if (_adWatchObj != null && _adWatchObj.activeInHierarchy && _videoButtonCanvas != null && _videoButton != null && !_giveRewardWithoutWatchingAd)
            isInteractableAd = _hasInternet;
        else
            isInteractableAd = true;

        // A full boost hides the video button, except while the tutorial free reward is pending,
        // so the guided press still works.
        isInteractableAd &= (!isGemShop || _giveRewardWithoutWatchingAd);

        // The video button is fully hidden rather than dimmed, and UI values are written only when
        // they differ from the current ones.
        if (_videoButtonCanvas != null)
            if (_videoButtonCanvas.alpha != (isInteractableAd ? 1 : 0)) _videoButtonCanvas.alpha = (isInteractableAd ? 1 : 0);
            
        if (_videoButton != null)
            if (_videoButton.interactable != isInteractableAd) _videoButton.interactable = isInteractableAd;

        bool isInteractableGem = !isGemShop;

        if (_gemButtonCanvas != null)
	        if (_gemButtonCanvas.alpha != (isInteractableGem ? 1 : 0.5f)) _gemButtonCanvas.alpha = (isInteractableGem ? 1 : 0.5f);

        bool isInteractableGem2 = !isGemShop;

        if (_gemButton != null)
            if (_gemButton.interactable != isInteractableGem2) _gemButton.interactable = isInteractableGem2;

        if (_raysPurple != null)
			_raysPurple.Rotate(0f, 0f, _rotateSpeed * Time.deltaTime);

		if(_containerCanvasGroup != null)
		{
			if(_showScreen == true)
			{
				// Fades at 4 alpha per second, so a full fade in or out takes a quarter of a
				// second.
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1f, 4f * Time.deltaTime);
				if(_containerCanvasGroup.alpha == 1f)
				{
					// Closing is allowed only after the fade-in finishes, because OnClosePressed
					// and the back button both check this flag.
					_tapToClose = true;
				}
			}
			else
			{
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0f, 4f * Time.deltaTime);

				// Once faded out, restarts the room's idle boost animation and ends this screen's
				// flow.
				if(MathProject.Approximately(_containerCanvasGroup.alpha, 0f) == true)
				{
					ScreenInRoom._pInstance?.StartSpeedBoostIdleAnim();
					EndFlow(null);
				}
			}
		}
		
		UpdateAnimations();

		UpdateTimer();

		UpdateTap();
	}

	private void OnDestroy()
	{
		if(_claimReward != null)
		{
			_claimReward._OnClaimed -= OnClaimedReward;
		}

		SpeedBoostController._OnPrizeClaimedStateChanged -= RefreshRewardClaimedAppearance;
	}

	/// <summary>
	/// Stores the reward to reveal and plays the reward sound; Update shows the claim panel after
	/// the 2 second delay instead of showing it at once.
	/// </summary>
	public void CreateUIRewards (eRewardType type, double amount, eEventCurrencyType paymentMethod)
	{
		if (SoundFacade._pExists == true)
			SoundFacade._pInstance.PlayOneShotSFX("DailySpinnerReward");

		_currentReward = type;
		_currentRewardAmount = amount;
		_currentPaymentMethod = paymentMethod;

		_showReward = true;
		_showRewardDelay = 2f;
	}

	/// <summary>
	/// Checks its guards in order: tutorial wait, input lock, feature permission. Any tutorial
	/// overlay is then closed and marked complete. In the tutorial path the boost is granted for
	/// free and no ad is requested. Otherwise a missing DailyRewardManager aborts, and an unready
	/// video or the forced no-ad flag opens the no-advert popup instead.
	/// </summary>
	public void OnVideoAdPressed ()
	{
		Debug.Log("[Screen_SpeedMultiplierBuff] OnVideoAdPressed");

		if (_isWaitingForFtue == true)
			return;

		if (_screenIsInteractable == false)
			return;

		if (GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT) == false)
			return;

		DisableFTUE(true);

		if (_btnVideoAnim != null) _btnVideoAnim.Play();

		if (SoundFacade._pExists == true)
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");

		if(_giveRewardWithoutWatchingAd)
		{
			AnalyticsManager.OnAdPopupClicked("speed_multiplier_tutorial", "watch_ad");
			_giveRewardWithoutWatchingAd = false;
			_screenIsInteractable = true;

			// Every grant in this class passes -1 as the amount and differs only in reason and
			// currency type.
			SpeedBoostController.AddToDuration(-1, eEventReasonNomCreate.FREE, eEventCurrencyType.FREE);
			if(_OnFreeRewardGiven != null) _OnFreeRewardGiven();

			return;
		}

		if(DailyRewardManager._pInstance == null)
			return;

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad");

        if (AdFacade._pInstance != null)
        {
            // If AdFacade is absent this check is skipped and the video is requested directly.
            if (!AdFacade._pInstance._pRewardVideoReady || GameData._pInstance._forceNoAdFoundProcedure)
            {
                _hasRVNotReady = true;

                if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing == false)
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);

                return;
            }   
        }
        // Input stays locked while the video plays; OnRewardVideoContinue unlocks it, paying the
        // boost once the video is watched.
        _screenIsInteractable = false;
        ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
    }

    /// <summary>
    /// Callback from the ad system: only a rewarded result adds duration, but the input lock is
    /// released in both cases.
    /// </summary>
    void OnRewardVideoContinue(bool rewarded)
    {
        if (rewarded)
            SpeedBoostController.AddToDuration(-1, eEventReasonNomCreate.ADS, eEventCurrencyType.ADVERT);

        _screenIsInteractable = true;
    }

	/// <summary>
	/// Acts only while the darken overlay is showing. It hides the pointing hand, stops ignoring
	/// the video button, closes the overlay and restores the normal watch-ad view. Passing true
	/// also reports the speed-boost video tutorial as complete; closing passes false, so the
	/// tutorial is not marked done.
	/// </summary>
	void DisableFTUE (bool complete)
	{
		if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing == true)
		{
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE);
			ScreenLayer_Darken.UnignoreUIElement(_videoButton.gameObject);

			ScreenLayer_Darken._pInstance.EndFlow(null);

			if (complete == true)
				FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.SPEED_BOOST);

			if (_adFreeObj != null && _adWatchObj != null)
			{
				_adFreeObj.SetActive(false);
				_adWatchObj.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Also refuses while any tutorial is active. With too few gems it opens the premium shop
	/// snapped to element 1 when that feature is allowed; otherwise it charges the chest gem cost
	/// and grants the boost.
	/// </summary>
	public void OnGemsPressed()
	{
		if (_isWaitingForFtue == true)
			return;

		if (_screenIsInteractable == false)
			return;

		if (GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT) == false)
			return;

		if (GameData._pInstance == null)
			return;

		if (ControllerFtue._pFtueActive == true)
			return;

		if(ControllerCurrency._pGems < GameData._pInstance._pChestGemCost)
		{
			//Open Gems Shop
			AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.SPEED_MULTIPLIER);

			SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");

			if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM) == true)
			{
				if (Screen_PremiumShop._pInstance != null && Screen_PremiumShop._OnSnapToElementIndex != null)
				{
					Screen_PremiumShop._OnSnapToElementIndex(1);
				}

				Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
			}
		}
		else
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

			AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency");
			
			if(_btnGemsAnim != null) _btnGemsAnim.Play();
			
			// GemsRemove reports through its out parameter which currency type was spent, and that
			// type is forwarded to the boost grant.
			ControllerCurrency.GemsRemove(GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.SPEED_MULTIPLIER, out eEventCurrencyType currencyTypeGot);
			SpeedBoostController.AddToDuration(-1, eEventReasonNomCreate.HARD_CURRENCY, currencyTypeGot);
		}
	}

    public void OnClosePressed()
    {
        if (_isWaitingForFtue == true)
            return;

        if (_screenIsInteractable == false)
            return;

        // Only clears _showScreen; Update performs the fade-out and ends the flow when alpha
        // reaches zero.
        if(_tapToClose == true)
		{
			_showScreen = false;
			_tapToClose = false;

            if (SoundFacade._pExists == true)
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");

			DisableFTUE(false);

            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close");
        }
	}

	/// <summary>
	/// Ignored during the tutorial wait or the golden fruit tutorial stage. Otherwise it closes
	/// like the close button, but only if no earlier handler has already consumed the press.
	/// </summary>
	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
        if (_isWaitingForFtue == true)
            return;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.GOLDEN_FRUIT)
            return;

        if (_tapToClose == true)
		{
			if (isHandled) return;

			OnClosePressed();
			isHandled = true;
		}
	}

	/// <summary>
	/// Resets every per-visit flag and visual, so a reopened popup starts transparent, unable to
	/// close, and with the fill at its minimum.
	/// </summary>
	protected override void OnShowScreen ()
	{
		if (_OnSpeedBuffScreenOpened != null) _OnSpeedBuffScreenOpened();

		base.OnShowScreen ();

        _isBuffAdShowing = false;

		// Starting below zero makes the first UpdateAnimations call sample the curves at -0.2
		// before the clamp pulls the clock to zero.
		_screenAnimTime = -0.2f;
		_screenIsInteractable = true;
        _canCloseScreen = false;
        _tapToClose = false;
        _hasRVNotReady = false;

		_fillAmountActual = _minFill;
		_fillAmountDesired = _minFill;

		if(_imageTimerFill != null)
		{
			_imageTimerFill.fillAmount = _fillAmountActual;
		}

		// Rewinds the press animations and restores unit scale, so a button left mid-animation on
		// the previous visit appears at normal size.
		if(_btnGemsAnim != null && _btnVideoAnim != null)
		{
			_btnGemsAnim.Rewind();
			_btnGemsAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

			_btnVideoAnim.Rewind();
			_btnVideoAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
		}

		if(_containerCanvasGroup != null)
			_containerCanvasGroup.alpha = 0f;

		if(_boostCanvasGroup != null)
			_boostCanvasGroup.alpha = 0f;

		_showScreen = true;

		if (_adFreeObj != null && _adWatchObj != null)
		{
			_adFreeObj.SetActive(false);
			_adWatchObj.SetActive(true);
		}

		// When the speed-boost video tutorial is due, swaps to the free view, locks input and
		// waits 1.8 seconds before ShowFtue points at the video button.
		if (FtueWatchAds._pInstance != null)
		{
			if (FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.SPEED_BOOST) == true)
			{
				_giveRewardWithoutWatchingAd = true;
				_screenIsInteractable = false;

				if (_adFreeObj != null && _adWatchObj != null)
				{
					_adFreeObj.SetActive(true);
					_adWatchObj.SetActive(false);
				}

				_isWaitingForFtue = true;
				// Invoke finds ShowFtue by its name string, so renaming that method stops this
				// call without a compile error.
				Invoke("ShowFtue", 1.8f);
			}
		}

		// Analytics
		if(_giveRewardWithoutWatchingAd)
			AnalyticsManager.OnAdPopupShown("speed_multiplier_tutorial");
		else
			AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT);

		if(_closeText != null)
		{
			Color currColour = _closeText.color;
			currColour.a = 0f;
			_closeText.color = currColour;
		}

		// EnableCloseScreen is also invoked by name, 0.9 seconds after the screen is shown.
		Invoke("EnableCloseScreen", 0.9f);
		
		if(LocalisationFacade.Instance != null)
		{
            string addPhrase = LocalisationFacade.Instance.GetString(TXT_LOCALISATION_ID_ADD);

            // Falls back to the localisation key itself when no translation is returned.
            if (string.IsNullOrEmpty(addPhrase) == true)
                addPhrase = TXT_LOCALISATION_ID_ADD;

            // Divides the per-pip seconds by 60 before formatting them as minutes; for example,
            // 600 seconds per pip gives 10, and the int cast drops any fraction.
            int seconds = (int)(GameData._pInstance._pDoubleGoldSecondsPerPip / 60);
            addPhrase = addPhrase + " <color=#FBFE00>" + GameDefines.GlobalDefines.MinutesToFormattedString(seconds) +"</color>";
			
			if(_txtAddTime != null)
			{
				foreach(TMP_Text t in _txtAddTime)
				{
                    if (t == null) continue;

                    if (t.text != addPhrase)
					    t.text = addPhrase;
				}
			}
		}
		
		if(DailyRewardManager._pInstance != null && ControllerEarningsPerSecond._pInstance != null)
		{
            // Rewards are regenerated on every show, but only when both managers exist.
            DailyRewardManager._pInstance.GenerateNewRewards();

            Color col = Color.red;
            if (GameData._pInstance != null)
            {
            col = GameData._pInstance._pCurrencyColour;
            }

            if (_txtRewardSmall != null)
            {
            // The small reward label shows the gold from _pLargeGoldRewardMins of earnings, in the
            // currency colour, or in red when GameData is missing.
            double rewardNum = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(GameData._pInstance._pLargeGoldRewardMins, true);
            _txtRewardSmall.text = GameDefines.GlobalDefines.DoubleToFormattedString(rewardNum, col);
            }
            if (_txtRewardMed != null)
            {
            _txtRewardMed.text = "x" + 4;
            }
        }
		// Applies the claimed dimming on each show as well as on the controller event.
		RefreshRewardClaimedAppearance();
	}

	protected override void OnExitScreen()
	{
		if (_OnSpeedBuffScreenClosed != null) _OnSpeedBuffScreenClosed();

		base.OnExitScreen();

		if(ThoughtBubble._pIsShowing == true)
			ThoughtBubble.HideBubble();
	}

	void OnClaimedReward()
	{
		_screenIsInteractable = true;
	}
	
	private void EnableCloseScreen()
	{
		_canCloseScreen = true;
	}
	
	/// <summary>
	/// Computes the curve position before advancing the clock, so each frame samples the previous
	/// frame's time. Once the clock clamps at _screenAnimLength, every curve holds its final value.
	/// </summary>
	void UpdateAnimations()
	{
		float time = _screenAnimTime / _screenAnimLength;

		_screenAnimTime = Mathf.Clamp(_screenAnimTime + Time.deltaTime, 0f, _screenAnimLength);

		if(_bannerTrans != null)
		{
			float bannerScale = _bannerScaleAnim.Evaluate(time);
			_bannerTrans.localScale = new Vector3(bannerScale, bannerScale, bannerScale);
		}

		if(_bannerImage != null)
		{
			Color currColour = _bannerImage.color;
			currColour.a = _bannerAlphaAnim.Evaluate(time);
			_bannerImage.color = currColour;
		}

		if(_bannerTextTrans != null)
		{
			float bannerTextScale = _bannerTextScaleAnim.Evaluate(time);
			_bannerTextTrans.localScale = new Vector3(bannerTextScale, bannerTextScale, bannerTextScale);
		}

		if(_bannerTextText != null)
		{
			Color currColour = _bannerTextText.color;
			currColour.a = _bannerTextAlphaAnim.Evaluate(time);
			_bannerTextText.color = currColour;
		}

		// Boost
		if(_boostRect != null)
		{
			float boostScale = _boostScaleAnim.Evaluate(time);
			_boostRect.localScale = new Vector3(boostScale, boostScale, boostScale);
		}

		if(_boostCanvasGroup != null)
		{
			_boostCanvasGroup.alpha = _boostAlphaAnim.Evaluate(time);
		}

		// Rays
		if(_raysPurple != null)
		{
			float raysScale = _raysScaleAnim.Evaluate(time);
			_raysPurple.localScale = new Vector3(raysScale, raysScale, raysScale);
			Image rImage = _raysPurple.GetComponent<Image>();
			if(rImage != null)
			{
				Color rColour = rImage.color;
				rColour.a = _raysAlphaAnim.Evaluate(time);
				rImage.color = rColour;
			}
		}
	}

	/// <summary>
	/// Runs from the delayed Invoke. It shows the darken overlay, keeps the video button clickable
	/// through it and points the hand at it, then releases both the tutorial wait and the input
	/// lock.
	/// </summary>
	void ShowFtue()
	{
		if (ScreenLayer_Darken._pInstance != null)
		{
			Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);
			ScreenLayer_Darken.IgnoreUIElement(_videoButton.gameObject);
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _videoButton.GetComponent<RectTransform>());
		}

		_isWaitingForFtue = false;
		_screenIsInteractable = true;
	}

    /// <summary>
    /// Grants the boost with the NO_AD reason and closes the no-advert popup if it is open; it
    /// checks the tutorial wait but not the input lock.
    /// </summary>
    private void OnNoAdClaimedPressed()
    {
        if (_isWaitingForFtue == true)
            return;

        if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing == true)
            Screen_NoAdvert._pInstance.EndFlow();

        SpeedBoostController.AddToDuration(-1, eEventReasonNomCreate.NO_AD, eEventCurrencyType.ADVERT);
        _screenIsInteractable = true;
    }

    void UpdateTimer()
    {
        // The duration is truncated to whole seconds; for example, 59.9 becomes 59.
        TimeSpan timeSpan = new TimeSpan(0, 0, (int)SpeedBoostController._pSpeedBoostDuration);

        if (timeSpan.TotalSeconds <= 0)
        {
            _duration1GameObject?.SetActive(false);
            _duration2GameObject?.SetActive(false);
        }
        else
        {
            _duration1GameObject?.SetActive(true);
            _duration2GameObject?.SetActive(true);
            _durationText.text = GameDefines.GlobalDefines.TimeSpanToFormattedString(timeSpan, new Color(0.7f, 0.9f, 1f));
        }

        float currNormVal = SpeedBoostController._pSpeedBoostDurationNorm;
        // For example, with _minFill 0.1, _maxFill 0.9 and a normalised duration of 0.5, the
        // target fill is 0.5.
        _fillAmountDesired = _minFill + (_maxFill - _minFill) * currNormVal;

        if (_fillAmountActual != _fillAmountDesired)
        {
            // Moves at most 1 fill unit per second, so a change from 0.1 to 0.9 takes 0.8 seconds.
            _fillAmountActual = Mathf.MoveTowards(_fillAmountActual, _fillAmountDesired, Time.deltaTime * 1f);
        }

        if (_imageTimerFill != null && _imageTimerFill.fillAmount != _fillAmountActual)
        {
            _imageTimerFill.fillAmount = _fillAmountActual;
        }
    }

    /// <summary>
    /// The close hint fades in at 3 alpha per second only when closing is possible and neither the
    /// tutorial overlay nor the tutorial wait is active.
    /// </summary>
    void UpdateTap()
    {
        bool allowTap = _tapToClose;

        if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing == true)
            allowTap = false;

        if (_isWaitingForFtue == true)
            allowTap = false;

        if (_closeText != null)
        {
            Color col = _closeText.color;
            col.a = Mathf.MoveTowards(col.a, allowTap ? 1f : 0f, Time.deltaTime * 3f);
            if(_closeText.color != col)
                _closeText.color = col;
        }
    }

    /// <summary>
    /// Refreshes all three prize groups; Awake subscribes it to the controller's claimed-state
    /// event.
    /// </summary>
    private void RefreshRewardClaimedAppearance()
    {
        RefreshRewardClaimedAppearance(eRewardType.SMALL);
        RefreshRewardClaimedAppearance(eRewardType.MEDIUM);
        RefreshRewardClaimedAppearance(eRewardType.LARGE);
    }

    /// <summary>
    /// Dims one prize group to _rewardClaimedAlpha when its prize is claimed and sets full alpha
    /// otherwise; a value outside the enum is logged as an error.
    /// </summary>
    private void RefreshRewardClaimedAppearance(eRewardType rewardType)
    {
        switch (rewardType)
        {
            case eRewardType.SMALL:
                _rewardCanvasGroupSmall.alpha = SpeedBoostController.IsPrizeClaimed(rewardType) ? _rewardClaimedAlpha : 1f;
                break;
            case eRewardType.MEDIUM:
                _rewardCanvasGroupMedium.alpha = SpeedBoostController.IsPrizeClaimed(rewardType) ? _rewardClaimedAlpha : 1f;
                break;
            case eRewardType.LARGE:
                _rewardCanvasGroupLarge.alpha = SpeedBoostController.IsPrizeClaimed(rewardType) ? _rewardClaimedAlpha : 1f;
                break;
            default:
                Debug.LogError("[Screen_SpeedMultiplierBuff] RefreshRewardClaimedAppearance: Unexpected rewardType: " + rewardType);
                break;
        }
    }
}
