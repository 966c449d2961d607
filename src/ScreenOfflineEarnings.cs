/*
 * Shows the amount earned while the player was away and offers three ways to take it: the base
 * amount, the video multiplier after a rewarded ad (or free during the first-time tutorial), or
 * the gems multiplier paid with gems. Update runs two fades. The main panel fades in on show and
 * fades out once _exit is set, then calls EndFlow a single time. The reward panel, opened by the
 * ad or gems path, animates from curves and fades out after Collect, which then sets _exit. Claims
 * go out through the static _OnRewardsClaimed. SetOfflineEarnings must run before a reward panel
 * opens, because the panel multiplies the stored amount.
 */
using System;
using GameSparks;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;
using GameDefines;
using TMPro;

using PrinoLix.Ads;

public class ScreenOfflineEarnings : ScreenBaseProject
{
	/// <summary>
	/// Returns the instance stored by the most recent Awake; it is null until one has run.
	/// </summary>
	public static ScreenOfflineEarnings _pInstance
	{
		get
		{
			return _instance;
		}
	}
	protected override void Awake()
	{
		_instance = this;

		base.Awake();

		// Needs a scene object named UICamera with a Camera; CreateUICoinRewards uses it to turn
		// world positions into screen points.
		_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

		_exit = false;
		_finished = false;
	}
	protected override void Update()
	{
		base.Update();

		// The status is refreshed only while the verifier exists; otherwise the last value stays,
		// which is false before the first check.
		if(InternetReachabilityVerifier.Instance != null)
		{
			_hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
		}

		if(_adWatchObj != null && _adWatchObj.activeSelf && _watchVideoCanvasGroup != null && _watchVideoButton != null)
		{
			// When offline, the watch button is hidden through alpha and made non-interactive, but
			// its object stays active.
			_watchVideoCanvasGroup.alpha = _hasInternet ? 1f : 0f;
			_watchVideoButton.interactable = _hasInternet ? true : false;
		}

		// Exit fade: it first waits out _fadeDelay, the length of the pressed button's animation,
		// then lowers alpha by 4 per second, so going from 1 to 0 takes 0.25 s. _finished makes
		// EndFlow run only once.
		if(_exit)
		{
			_fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0f);
			if(_fadeDelay == 0f)
			{
				_screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * 4f);
				if(_screenAlpha == 0f)
				{
					if(_finished == false)
					{
						EndFlow(null);
						_finished = true;
					}
				}
			}
		}
		else
		{
			// The fade-in also rises by 4 per second, so the panel reaches full alpha 0.25 s after
			// OnShowScreen sets it to 0.
			_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4f);
		}

		if(_canvasGroupOfflineEarnings != null)
		{
			// While the reward panel shows, the main panel is forced invisible whatever
			// _screenAlpha holds.
			if(_rewardScreenShowing == false)
			{
				_canvasGroupOfflineEarnings.alpha = _screenAlpha;
			}
			else
			{
				_canvasGroupOfflineEarnings.alpha = 0f;
			}
		}

		// The gems button is hidden only when the player cannot afford it and the premium shop is
		// not permitted. For example, with cost 50, 20 gems and the shop allowed, it stays visible
		// so the press can lead to the shop.
		bool doShowGems = true;
		if(ControllerCurrency._pGems < GameData._pInstance._pGemsCostOfflineEarnings && !GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
		{
			doShowGems = false;
		}
		_useGemsButton.gameObject.SetActive(doShowGems);

		if(_rewardScreenShowing)
		{
			UpdateRewardScreen();
		}
	}

	/// <summary>
	/// Resets every per-showing flag and fade value, so a reused screen starts with nothing left
	/// from its last showing.
	/// </summary>
	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_screenIsInteractable = true;
		
		_screenAlpha = 0f;
		_fadeDelay = 0f;
		_exit = false;
		_exitReward = false;
		_finished = false;
		_clickedVideo = false;
		_rewardScreenShowing = false;
		_rewardScreenAlpha = 1f;
		_rewardScreenFadeOut = false;
		_rewardDoCollect = false;
		_rewardScreenAnimTime = 0f;
		_extraPurchaseMethod = eEventCurrencyType.FREE;

		// Without GameData, the method stops after the resets and leaves the button texts and
		// views unchanged.
		if(GameData._pInstance == null)
		{
			return;
		}

		if(_canvasGroupOfflineEarnings != null)
		{
			_canvasGroupOfflineEarnings.alpha = 0f;
		}

		if(_rewardScreen != null)
		{
			_rewardScreen.SetActive(false);
		}
		if(_rewardScreenRewardImage != null)
		{
			_rewardScreenRewardImage.gameObject.SetActive(true);
		}

		if(_btnObjWatchAd != null && GameData._pInstance != null)
		{
			_btnObjWatchAd.SetActive(GameData._pInstance._pOfflineEarningsHasAdvertOption);
		}

		LocalisationFacade locFac = LocalisationFacade.Instance;
		// A missing facade gives null strings, which concatenate as empty, so the texts then show
		// only the numbers.
		string getXText = locFac?.GetString("GET_X");
		string freeString = locFac?.GetString("HUD_FREE");

		// populate buttons with data
		if(_gemsMultiplierText != null)
		{
			_gemsMultiplierText.text = getXText + GameData._pInstance._pGemsMultiplierOfflineEarnings;
		}
		if(_gemsAmountText != null)
		{
			_gemsAmountText.text = GameData._pInstance._pGemsCostOfflineEarnings.ToString();
		}

		_adFreeObj?.SetActive(false);
		_adWatchObj?.SetActive(true);
		if(_imageTransform != null)
		{
			_imageTransform.gameObject.SetActive(true);
		}

		//check ftue
		if(FtueWatchAds._pInstance != null &&
			FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.OFFLINE_EARNINGS))
		{
			// When the tutorial is due, the free-reward view replaces the watch view and input is
			// blocked. ShowFtue runs after 1.8 s and unblocks input.
			_giveRewardWithoutWatchingAd = true;
			_screenIsInteractable = false;
			_adFreeObj?.SetActive(true);
			_adWatchObj?.SetActive(false);
			_isWaitingForFtue = true;
			Invoke("ShowFtue", 1.8f);
		}

		// Analytics uses a separate placement name for the tutorial showing.
		if(_giveRewardWithoutWatchingAd)
		{
			AnalyticsManager.OnAdPopupShown("double_offline_earnings_tutorial", null);
		}
		else
		{
			AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, null);
		}

		// The free label is the localised GET_X text, the multiplier, a space and the localised
		// free word; with multiplier 2 it reads GET_X + "2" + " " + HUD_FREE.
		if(_adFreeObj.activeSelf && _videoMultiplierTextFree != null)
		{
			_videoMultiplierTextFree.text = getXText + GameData._pInstance._pVideoMultiplierOfflineEarnings + " " + freeString;
		}
		if(_videoMultiplierText != null)
		{
			_videoMultiplierText.text = getXText + GameData._pInstance._pVideoMultiplierOfflineEarnings;
		}
	}

	/// <summary>
	/// Stores the base amount that ShowRewardScreen multiplies. The text uses the GameData currency
	/// colour, or red when GameData is absent.
	/// </summary>
	public void SetOfflineEarnings(double amount)
	{
		_offlineEarningsAmount = amount;

		if(_textOfflineEarnings != null)
		{
			Color c = Color.red;
			if(GameData._pInstance != null)
			{
				c = GameData._pInstance._pCurrencyColour;
			}
			string str = GlobalDefines.DoubleToFormattedString(amount, c);
			_textOfflineEarnings.text = str;
		}
	}

	/// <summary>
	/// Takes the base amount. It reports multiplier 1 as FREE, starts the exit fade once the button
	/// animation ends, and bursts 8 coins from the image.
	/// </summary>
	public void BtnAcceptOfflineEarnings()
	{
		if(_isWaitingForFtue) return;
		if(_screenIsInteractable == false) return;
		if(ScreenLayer_Darken._pInstance._pIsShowing) return;
		if(_exit) return;

		if(_OnRewardsClaimed != null)
		{
			_OnRewardsClaimed(1f, eEventCurrencyType.FREE);
		}

		if(SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiBack");
		}

		// The returned value is used as a delay in seconds; Update counts it down before the fade
		// starts.
		_fadeDelay = PlayButtonAnimation(_btnAcceptOfflineEarningsAnim);
		_exit = true;

		AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close", null);

		if(_imageTransform != null)
		{
			_imageTransform.gameObject.SetActive(true);
		}

		CreateUICoinRewards(_imageTransform, 8);
	}

	/// <summary>
	/// Closes the no-advert popup if it is open, then opens the reward panel with the video
	/// multiplier as ADVERT, starting at alpha 0 so it fades in.
	/// </summary>
	void OnNoAdClaimedPressed()
	{
		if(_isWaitingForFtue) return;

		if(Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing)
		{
			Screen_NoAdvert._pInstance.EndFlow(null);
		}
		ShowRewardScreen(GameData._pInstance._pVideoMultiplierOfflineEarnings, eEventCurrencyType.ADVERT, 0f);
	}

	/// <summary>
	/// Handles the watch-ad button through one of three paths: the tutorial grant, the rewarded
	/// video, or an immediate reward when no AdFacade exists.
	/// </summary>
	public void BtnAdvertOfflineEarnings()
	{
		Debug.Log("[ScreenOfflineEarnings] BtnAdvertOfflineEarnings");
		if(_isWaitingForFtue) return;
		// _clickedVideo stops repeat taps. It is cleared again when no ad is available or the
		// video is closed early, so the player can retry.
		if(_clickedVideo) return;
		if(_screenIsInteractable == false) return;
		if(GameData._pInstance == null) return;

		// Passing true records the tutorial as complete if its overlay is up, because tapping the
		// highlighted button finishes it.
		CheckHideFtue(true);

		if(SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiConfirm");
		}
		_btnOfflineEarningsAdAnim.Play();
		_clickedVideo = true;

		// The tutorial path grants the video multiplier as FREE without an ad. The flag is cleared
		// so the next tap needs a real video.
		if(_giveRewardWithoutWatchingAd)
		{
			Debug.Log("[ScreenOfflineEarnings] BtnAdvertOfflineEarnings: _giveRewardWithoutWatchingAd=true");
			AnalyticsManager.OnAdPopupClicked("double_offline_earnings_tutorial", "watch_ad", null);
			_giveRewardWithoutWatchingAd = false;
			ShowRewardScreen(GameData._pInstance._pVideoMultiplierOfflineEarnings, eEventCurrencyType.FREE, 0f);
		}
		else
		{
			AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad", null);

			if(AdFacade._pInstance != null)
			{
				// If no video is ready, or the no-ad procedure is forced, the no-advert popup
				// opens unless it is already showing. The tap is then released so the player can
				// retry.
				if(AdFacade._pInstance._pRewardVideoReady == false || GameData._pInstance._forceNoAdFoundProcedure)
				{
					if(Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing == false)
					{
						ScreenFacade screenFacade = Facades<ScreenFacade>.Instance;
						screenFacade.ShowPopupOverlay(Screen_NoAdvert._pInstance, null, null);
					}
					_clickedVideo = false;
					return;
				}

				// The reward waits for the video; one closed early clears _clickedVideo so the
				// player can retry.
				ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
				return;
			}
			// With no AdFacade the panel opens straight away at the default alpha of 1, with no
			// fade-in.
			ShowRewardScreen(GameData._pInstance._pVideoMultiplierOfflineEarnings, eEventCurrencyType.ADVERT);
		}
	}

	/// <summary>
	/// Callback from the ad facade. Only a rewarded result opens the panel.
	/// </summary>
	void OnRewardVideoContinue(bool rewarded)
	{
		if(rewarded)
		{
			ShowRewardScreen(GameData._pInstance._pVideoMultiplierOfflineEarnings, eEventCurrencyType.ADVERT);
		}
		else
		{
			_clickedVideo = false;
		}
	}

	#region FTUE

	/// <summary>
	/// Called through Invoke by its string name, so renaming it breaks both the delayed call and
	/// the IsInvoking/CancelInvoke checks. It opens the darken overlay, keeps the watch button
	/// above it, and points the tutorial hand at that button.
	/// </summary>
	void ShowFtue()
	{
		if(ScreenLayer_Darken._pInstance != null)
		{
			ScreenFacade screenFacade = Facades<ScreenFacade>.Instance;
			screenFacade.ShowPopupOverlay(ScreenLayer_Darken._pInstance);

			ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
		}
		_screenIsInteractable = true;
		_isWaitingForFtue = false;
	}
	/// <summary>
	/// Undoes the tutorial in two steps. First it cancels a pending ShowFtue and restores the watch
	/// view. Then, if the darken overlay is up, it removes the hand and overlay and records
	/// completion only when isCompleteFtue is true.
	/// </summary>
	void CheckHideFtue(bool isCompleteFtue)
	{
		if(_isWaitingForFtue)
		{
			if(IsInvoking("ShowFtue")) CancelInvoke("ShowFtue");
			_screenIsInteractable = true;
			_isWaitingForFtue = false;
			_adFreeObj?.SetActive(false);
			_adWatchObj?.SetActive(true);
		}

		if(ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
		{
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE, null);
			ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);
			ScreenLayer_Darken._pInstance.EndFlow();

			if(isCompleteFtue)
			{
				FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.OFFLINE_EARNINGS);
			}

			_adFreeObj?.SetActive(false);
			_adWatchObj?.SetActive(true);
		}
	}

	/// <summary>
	/// Leaving the screen closes any tutorial overlay without marking it complete.
	/// </summary>
	protected override void OnExitScreen()
	{
		base.OnExitScreen();

		CheckHideFtue(false);
	}

	#endregion FTUE

	/// <summary>
	/// Back acts as taking the base amount, or as Collect while the reward panel shows. It is marked
	/// handled even when the guards reject the press.
	/// </summary>
	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		// A press already handled by another listener is ignored and left as handled.
		if(isHandled == true)
		{
			return;
		}

		if(_rewardScreenShowing)
		{
			BtnCollect();
		}
		else
		{
			BtnAcceptOfflineEarnings();
		}
		isHandled = true;
	}

	/// <summary>
	/// Passes the multiplier and currency type to the subscribers; with none subscribed, nothing is
	/// granted.
	/// </summary>
	void GiveExtraRewards(float multiplier, eEventCurrencyType purchaseMethod)
	{
		if(_OnRewardsClaimed != null)
		{
			_OnRewardsClaimed(multiplier, purchaseMethod);
		}
	}

	/// <summary>
	/// Spends gems for the gems multiplier, or sends the player toward the shop when the balance is
	/// too low.
	/// </summary>
	public void BtnUseGemsPressed()
	{
		if(_isWaitingForFtue) return;
		if(GameData._pInstance == null) return;
		if(_screenIsInteractable == false) return;

		// When the player cannot afford it, the method logs the shortfall, plays the fail sound,
		// opens the premium shop scrolled to element 1 if permitted, animates the button and
		// returns without spending.
		if(ControllerCurrency._pGems < GameData._pInstance._pGemsCostOfflineEarnings)
		{
			AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pGemsCostOfflineEarnings, eEventReasonCurrencyHardSpend.OFFLINE_EARNINGS);

			SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");

			if(GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM) && Screen_PremiumShop._pInstance != null)
			{
				if(Screen_PremiumShop._OnSnapToElementIndex != null)
				{
					Screen_PremiumShop._OnSnapToElementIndex(1);
				}
				ScreenFacade screenFacade = Facades<ScreenFacade>.Instance;
				screenFacade.ShowPopupOverlay(Screen_PremiumShop._pInstance, null, null);
			}

			PlayButtonAnimation(_btnOfflineEarningsGemAnim);
			return;
		}

		SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

		eEventCurrencyType purchaseMethod;
		// GemsRemove reports how the gems were paid; that method travels with the claim in place
		// of a fixed type.
		ControllerCurrency.GemsRemove(GameData._pInstance._pGemsCostOfflineEarnings, eEventReasonCurrencyHardSpend.OFFLINE_EARNINGS, out purchaseMethod);

		PlayButtonAnimation(_btnOfflineEarningsGemAnim);
		ShowRewardScreen(GameData._pInstance._pGemsMultiplierOfflineEarnings, purchaseMethod, 0f);

		AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency", null);
	}
	/// <summary>
	/// Opens the reward panel showing the stored amount times the multiplier, for example 1500 × 3
	/// = 4500. A startAlpha of 0 fades in over 0.25 s and 1 shows at once. Calling
	/// UpdateRewardScreen right away applies the curves before the first frame is drawn.
	/// </summary>
	void ShowRewardScreen(float multiplier, eEventCurrencyType purchaseMethod, float startAlpha = 1f)
	{
		_rewardScreenAlpha = startAlpha;
		_rewardScreenShowing = true;
		_extraPurchaseMethod = purchaseMethod;
		_multiplier = multiplier;
		if(_rewardScreen != null)
		{
			_rewardScreen.SetActive(true);
		}
		double amount = _offlineEarningsAmount * multiplier;

		if(_rewardAmountText != null)
		{
			Color c = Color.red;
			if(GameData._pInstance != null)
			{
				c = GameData._pInstance._pCurrencyColour;
			}
			string str = GlobalDefines.DoubleToFormattedString(amount, c);
			_rewardAmountText.text = str;
		}

		UpdateRewardScreen();
	}
	void UpdateRewardScreen()
	{
		// After Collect, the fade-out waits for the collect button animation, then drops by 4 per
		// second.
		if(_rewardScreenFadeOut)
		{
			_fadeDelayReward = Mathf.Max(_fadeDelayReward - Time.deltaTime, 0f);
			if(_fadeDelayReward == 0f)
			{
				_rewardScreenAlpha = MathProject.Clamp01(_rewardScreenAlpha - Time.deltaTime * 4f);
			}
		}
		else
		{
			_rewardScreenAlpha = MathProject.Clamp01(_rewardScreenAlpha + Time.deltaTime * 4f);
		}

		if(_rewardCanvasGroup != null)
		{
			_rewardCanvasGroup.alpha = _rewardScreenAlpha;
		}

		// At zero alpha, _exit is set so the main Update runs its exit fade and ends the flow.
		// Because the fade-in adds before this check, zero is normally reached only while fading
		// out.
		if(_rewardScreenAlpha == 0f)
		{
			_exit = true;
		}

		// The normalised time is taken before the clock advances, so the first call evaluates the
		// curves at 0. The clamp holds them at their end values once _rewardScreenAnimLength has
		// passed; for example, with a length of 0.8 and a time of 0.4, the value is 0.5.
		float normalisedTime = _rewardScreenAnimTime / _rewardScreenAnimLength;
		_rewardScreenAnimTime = Mathf.Clamp(_rewardScreenAnimTime + Time.deltaTime, 0f, _rewardScreenAnimLength);

		if(_rewardScreenBannerTransform != null)
		{
			float scale = _rewardScreenBannerScale.Evaluate(normalisedTime);
			_rewardScreenBannerTransform.localScale = new Vector3(scale, scale, scale);
		}
		if(_rewardScreenBannerImage != null)
		{
			Color c = _rewardScreenBannerImage.color;
			c.a = _rewardScreenBannerAlpha.Evaluate(normalisedTime);
			// The colour is assigned only when it differs, so frames with no change leave the
			// graphic alone.
			if(_rewardScreenBannerImage.color != c)
			{
				_rewardScreenBannerImage.color = c;
			}
		}

		if(_rewardScreenBannerTextTransform != null)
		{
			float scale = _rewardScreenBannerTextScale.Evaluate(normalisedTime);
			_rewardScreenBannerTextTransform.localScale = new Vector3(scale, scale, scale);
		}
		if(_rewardScreenBannerTextText != null)
		{
			Color c = _rewardScreenBannerTextText.color;
			c.a = _rewardScreenBannerTextAlpha.Evaluate(normalisedTime);
			if(_rewardScreenBannerTextText.color != c)
			{
				_rewardScreenBannerTextText.color = c;
			}
		}

		float rewardScale = _rewardScreenRewardScale.Evaluate(normalisedTime);
		float rewardAlpha = _rewardScreenRewardAlpha.Evaluate(normalisedTime);
		if(_rewardScreenRewardTransform != null)
		{
			_rewardScreenRewardTransform.localScale = new Vector3(rewardScale, rewardScale, rewardScale);
		}
		if(_rewardScreenAmountTransform != null)
		{
			_rewardScreenAmountTransform.localScale = new Vector3(rewardScale, rewardScale, rewardScale);
		}
		if(_rewardScreenRewardImage != null)
		{
			Color c = _rewardScreenRewardImage.color;
			c.a = rewardAlpha;
			if(_rewardScreenRewardImage.color != c)
			{
				_rewardScreenRewardImage.color = c;
			}
		}
		if(_rewardScreenAmountText != null)
		{
			Color c = _rewardScreenAmountText.color;
			c.a = rewardAlpha;
			if(_rewardScreenAmountText.color != c)
			{
				_rewardScreenAmountText.color = c;
			}
		}

		// The glow pulses at 0.6 cycles per second between 0.9 and 1.1, times the reward scale, so
		// it grows in with the reward.
		float glowScale = Mathf.Sin(Time.time * Mathf.PI * 2f * 0.6f) * 0.1f + 1f;
		glowScale *= rewardScale;
		if(_rewardScreenGlowTransform != null && _rewardScreenWhiteGlowTransform != null)
		{
			Vector3 v = new Vector3(glowScale, glowScale, glowScale);
			_rewardScreenGlowTransform.localScale = v;
			_rewardScreenWhiteGlowTransform.localScale = v;
		}

		if(_rewardScreenRays1Transform != null)
		{
			// The two ray layers turn in opposite directions, at 80 and 70 degrees per second.
			_rewardScreenRays1Transform.Rotate(new Vector3(0f, 0f, -80f * Time.deltaTime));
		}
		if(_rewardScreenRays1Image != null)
		{
			Color c = _rewardScreenRays1Image.color;
			c.a = rewardAlpha;
			if(_rewardScreenRays1Image.color != c)
			{
				_rewardScreenRays1Image.color = c;
			}
		}
		if(_rewardScreenRays2Transform != null)
		{
			_rewardScreenRays2Transform.Rotate(new Vector3(0f, 0f, 70f * Time.deltaTime));
		}
		if(_rewardScreenRays2Image != null)
		{
			Color c = _rewardScreenRays2Image.color;
			c.a = rewardAlpha;
			if(_rewardScreenRays2Image.color != c)
			{
				_rewardScreenRays2Image.color = c;
			}
		}

		if(_rewardScreenCollectTransform != null)
		{
			float scale = _rewardScreenCollectScale.Evaluate(normalisedTime);
			_rewardScreenCollectTransform.localScale = new Vector3(scale, scale, scale);
		}
		if(_rewardScreenCollectText != null && _rewardScreenCollectImage != null)
		{
			Color c = _rewardScreenCollectText.color;
			c.a = _rewardScreenCollectAlpha.Evaluate(normalisedTime);
			if(_rewardScreenCollectText.color != c)
			{
				_rewardScreenCollectText.color = c;
			}
			c = _rewardScreenCollectImage.color;
			c.a = _rewardScreenCollectAlpha.Evaluate(normalisedTime);
			if(_rewardScreenCollectImage.color != c)
			{
				_rewardScreenCollectImage.color = c;
			}
		}
	}
	/// <summary>
	/// _exitReward allows one collect per showing. The claim goes out at once, the image hides, 24
	/// coins burst, and the fade-out starts when the button animation ends.
	/// </summary>
	public void BtnCollect()
	{
		if(_exitReward)
		{
			return;
		}

		GiveExtraRewards(_multiplier, _extraPurchaseMethod);

		_rewardScreenFadeOut = true;
		_rewardDoCollect = true;
		_exitReward = true;

		if(_rewardScreenRewardImage != null)
		{
			_rewardScreenRewardImage.gameObject.SetActive(false);
		}

		_fadeDelayReward = PlayButtonAnimation(_btnRewardAnim);

		CreateUICoinRewards(_rewardScreenRewardTransform, 24);
	}

	/// <summary>
	/// Converts the source's world position to a screen point through the UI camera and spawns
	/// count exploding coin sprites plus one effect there. It does nothing if the room screen, the
	/// camera or the source is missing.
	/// </summary>
	private void CreateUICoinRewards(Transform srcTransform, int count)
	{
		if(	ScreenInRoom._pInstance != null
			&& _uiCamera != null
			&& srcTransform != null)
		{
			Vector2 screenPos3d = RectTransformUtility.WorldToScreenPoint(_uiCamera, srcTransform.position);
			for(int i = 0; i < count; ++i)
			{
				ScreenInRoom._pInstance.CreateUIReward(screenPos3d, ScreenInRoom.eUIRewardType.COINS, ScreenInRoom.eUIRewardMovement.EXPLODE);
			}
			ScreenInRoom._pInstance.CreateUIRewardFX(screenPos3d, ScreenInRoom.eUIRewardType.COINS);
		}
	}

	private static ScreenOfflineEarnings _instance = null;

	/// <summary>
	/// Placement and location names sent with the ad analytics events and the rewarded-video
	/// request.
	/// </summary>
	private const string ANALYTICS_AD_PLACEMENT = "double_offline_earnings";
	private const string ANALYTICS_AD_LOCATION = "main_screen";

	/// <summary>
	/// _adFreeObj and _adWatchObj are alternate views: the tutorial shows the free one and every
	/// other path shows the watch one.
	/// </summary>
	[SerializeField]
	GameObject _adFreeObj;
	[SerializeField]
	GameObject _adWatchObj;

	public CanvasGroup _canvasGroupOfflineEarnings = null;
	public TextMeshProUGUI _textOfflineEarnings = null;

	public Animation _btnAcceptOfflineEarningsAnim = null;
	public Animation _btnOfflineEarningsAdAnim = null;
	public Animation _btnOfflineEarningsGemAnim = null;
	public Animation _btnRewardAnim = null;

	public Button _watchVideoButton = null;
	public CanvasGroup _watchVideoCanvasGroup = null;
	public Button _useGemsButton = null;
	public Transform _imageTransform = null;

	[SerializeField]
	TMP_Text _videoMultiplierTextFree = null;
	[SerializeField]
	TMP_Text _videoMultiplierText = null;

	[SerializeField]
	TMP_Text _gemsMultiplierText = null;
	[SerializeField]
	TMP_Text _gemsAmountText = null;

	[SerializeField]
	CanvasGroup _gemsButtonCanvasGroup = null;
	[SerializeField]
	GameObject _gemsButtonShine = null;
	[SerializeField]
	GameObject _btnObjWatchAd = null;

	// reward screen
	[Header("Reward Screen")]
	public GameObject _rewardScreen = null;
	public TextMeshProUGUI _rewardAmountText = null;
	public CanvasGroup _rewardCanvasGroup = null;
	public GameObject _rewardCoinPrefab = null;

	public Image _rewardScreenRewardImage = null;
	public RectTransform _rewardScreenRewardTransform = null;

	public RectTransform _rewardScreenRays1Transform = null;
	public Image _rewardScreenRays1Image = null;
	public RectTransform _rewardScreenRays2Transform = null;
	public Image _rewardScreenRays2Image = null;
	public RectTransform _rewardScreenGlowTransform = null;
	public Image _rewardScreenGlowImage = null;
	public RectTransform _rewardScreenWhiteGlowTransform = null;

	public RectTransform _rewardScreenBannerTransform = null;
	public Image _rewardScreenBannerImage = null;
	public RectTransform _rewardScreenBannerTextTransform = null;
	public TextMeshProUGUI _rewardScreenBannerTextText = null;

	public RectTransform _rewardScreenCollectTransform = null;
	public Image _rewardScreenCollectImage = null;
	public TextMeshProUGUI _rewardScreenCollectText = null;

	public RectTransform _rewardScreenAmountTransform = null;
	public TextMeshProUGUI _rewardScreenAmountText = null;

	/// <summary>
	/// Length in seconds of the curve-driven intro; _rewardScreenAnimTime is clamped to it.
	/// </summary>
	public float _rewardScreenAnimLength;
	private float _rewardScreenAnimTime;
	public AnimationCurve _rewardScreenBannerScale;
	public AnimationCurve _rewardScreenBannerAlpha;
	public AnimationCurve _rewardScreenBannerTextScale;
	public AnimationCurve _rewardScreenBannerTextAlpha;
	public AnimationCurve _rewardScreenRewardScale;
	public AnimationCurve _rewardScreenRewardAlpha;
	public AnimationCurve _rewardScreenCollectScale;
	public AnimationCurve _rewardScreenCollectAlpha;

	private Camera _uiCamera = null;
	private float _screenAlpha;
	/// <summary>
	/// Seconds left before the main panel starts fading out; it is set from the accept button
	/// animation.
	/// </summary>
	private float _fadeDelay;
	/// <summary>
	/// Seconds left before the reward panel starts fading out; it is set from the collect button
	/// animation.
	/// </summary>
	private float _fadeDelayReward;
	private bool _screenIsInteractable = true;
	/// <summary>
	/// Set by Accept or by the reward panel reaching zero; it starts the main fade-out and blocks
	/// further accepts.
	/// </summary>
	private bool _exit;
	private bool _exitReward;
	/// <summary>
	/// Guards EndFlow so it runs once per showing, even while alpha stays at zero.
	/// </summary>
	private bool _finished;
	private bool _clickedVideo;
	private bool _giveRewardWithoutWatchingAd = false;
	private bool _rewardScreenShowing;
	private float _rewardScreenAlpha;
	private bool _rewardScreenFadeOut;
	private bool _rewardDoCollect;
	private float _multiplier;
	private double _offlineEarningsAmount;
	private bool _hasInternet;
	private bool _isWaitingForFtue;
	private eEventCurrencyType _extraPurchaseMethod;

	/// <summary>
	/// Static claim hook. The accept path sends multiplier 1 as FREE; Collect sends the chosen
	/// multiplier with its currency type.
	/// </summary>
	public static Action<float, eEventCurrencyType> _OnRewardsClaimed;
}
