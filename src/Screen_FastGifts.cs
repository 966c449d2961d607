/*
 * Popup that lets the player start the double-reward timer in one of three ways: by watching a
 * rewarded video, by paying gems, or for free during a first-time tutorial. Showing the screen
 * resets the per-visit flags and fills in the cost and body texts. Each button checks the shared
 * flags _exit, _isWaitingForFtue and _screenIsInteractable before it acts. A granted reward goes
 * through RewardPlayerFastFreeGifts, which sets _exit, and the close button sets it too. Update
 * then waits out _fadeDelay, fades the canvas group to zero and closes the popup once, guarded by
 * _finished.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using mirevex.animationframerateeditor;
using PrinoLix.Ads;

public class Screen_FastGifts : ScreenBaseProject
{
    #region Public & Serialized
        /// <summary>
        /// Placement name sent to analytics and to the ad call; the tutorial path reports a
        /// separate placement string instead.
        /// </summary>
        private const string ANALYTICS_AD_PLACEMENT = "double_reward_timer";
        private const string ANALYTICS_AD_LOCATION = "main_screen";
        /// <summary>
        /// Set in Awake with no checks, so a later instance replaces an earlier one.
        /// </summary>
        private static Screen_FastGifts _instance;
        public static Screen_FastGifts _pInstance
        {
            get
            {
                return _instance;
            }
        }

        [SerializeField]
        private TMP_Text _fastGiftsCostText;

        /// <summary>
        /// _adFreeObj and _adWatchObj are toggled as a pair: the free variant during the tutorial,
        /// the watch variant otherwise; both must be assigned for either to change.
        /// </summary>
        [SerializeField]
        private GameObject _adFreeObj;
        [SerializeField]
        private GameObject _adWatchObj;

        [SerializeField]
        private Button _watchVideoButton;

        [SerializeField]
        private Animation _animation;
        /// <summary>
        /// Per-button press animations; the value PlayButtonAnimation returns for them is stored in
        /// _fadeDelay, so the fade waits for the press to play.
        /// </summary>
        [SerializeField]
        private Animation _animationBtnVideo;
        [SerializeField]
        private Animation _animationBtnGems;
        [SerializeField]
        private Animation _animationBtnClose;

        [SerializeField]
        private TMP_Text _gemsAmountText;

        [SerializeField]
        private TMP_Text _bodyText;

        public CanvasGroup _canvasGroupFastGifts;
    #endregion

    #region Private & Protected
        
        /// <summary>
        /// Mirrored into the canvas group; it starts at 1 on show and drops by 4 per second on
        /// exit, so the fade takes about 0.25 s after the delay.
        /// </summary>
        private float _screenAlpha = 0;
        /// <summary>
        /// Latch so the room prompt and EndFlow run once per exit, not on every frame after alpha
        /// reaches zero.
        /// </summary>
        private bool _finished;
        private bool _exit = false;

        /// <summary>
        /// Seconds left before the fade starts; Update counts it down and clamps it at zero.
        /// </summary>
        private float _fadeDelay = 0;

        /// <summary>
        /// True from show until the delayed ShowFtue call; every button handler returns early
        /// meanwhile.
        /// </summary>
        private bool _isWaitingForFtue;
        /// <summary>
        /// False while the tutorial delay runs or a video is pending.
        /// </summary>
        private bool _screenIsInteractable;
        /// <summary>
        /// Set on the tutorial path so that the first press grants the reward without an ad;
        /// cleared once used.
        /// </summary>
        private bool _giveRewardWithoutWatchingAd;
        private bool _hasRVNotReady;

        public static Action _OnScreenShown;
        public static Action _OnRewardGiven;
    #endregion

    #region Methods
        protected override void Awake()
        {
            _instance = this;

            base.Awake();
            _exit = false;
            _finished = false;
        }

        protected override void Update()
        {
            base.Update();

            if (_exit)
            {
                // Example: a 0.5 s button animation holds alpha at 1 for 0.5 s, then it falls
                // below zero in about 0.25 s.
                _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0f);
                if (_fadeDelay == 0)
                {
                    _screenAlpha -= Time.deltaTime * 4;
                    _canvasGroupFastGifts.alpha = _screenAlpha;
                    if (_screenAlpha < 0.0f)
                    {
                        _screenAlpha = 0.0f;

                        if (!_finished)
                        {
                            // Turns the room's fast-gift prompt back on before this popup ends its
                            // flow.
                            ScreenInRoom._pInstance?.EnableFastGiftPrompt(true);
                            EndFlow(null);
                            _finished = true;
                        }
                    }
                }
            }

            // While the watch variant is visible, the video button follows connectivity every
            // frame.
            if (_adWatchObj != null && _adWatchObj.activeInHierarchy)
            {
                if (_watchVideoButton != null)
                {
                    _watchVideoButton.interactable = InternetCheckFacade._pIsOnline;
                }
            }
        }

        protected override void OnShowScreen()
        {
            base.OnShowScreen();
            _screenAlpha = 1;
            _canvasGroupFastGifts.alpha = _screenAlpha;

            // The same instance is reused for each showing, so the state left by the previous
            // visit is cleared here.
            _exit = false;
            _finished = false;
            _screenIsInteractable = true;
            _isWaitingForFtue = false;
            _hasRVNotReady = false;
            _fastGiftsCostText.text = GameData._pInstance._pGemsCostDoubleRewardAd.ToString();

            if (_gemsAmountText != null)
            {
                _gemsAmountText.text = GameData._pInstance._pGemsCostDoubleRewardAd.ToString();
            }

            // Replaces the (A) token in the localised body with _pGiftDoubleSpeedTime truncated by
            // the int cast, so 2.9 becomes 2.
            string text = LocalisationFacade.Instance?.GetString("FAST_GIFTS_BODY_TEXT");
            if (text != null && GameData._pInstance != null)
            {
                var hours = (int)GameData._pInstance._pGiftDoubleSpeedTime;
                _bodyText?.SetText(text.Replace("(A)", hours.ToString()));
            }
            
            if (_adFreeObj != null && _adWatchObj != null)
            {
                // Tutorial path: shows the free variant, blocks input and schedules ShowFtue 1.8 s
                // later.
                if (FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.FAST_GIFTS))
                {
                    _adFreeObj.SetActive(true);
                    _adWatchObj.SetActive(false);
                    _giveRewardWithoutWatchingAd = true;
                    _screenIsInteractable = false;
                    _isWaitingForFtue = true;
                    Invoke(nameof(ShowFtue), 1.8f);
                }
                else
                {
                    _adFreeObj.SetActive(false);
                    _adWatchObj.SetActive(true);
                }
            }
            
            _animation?.Play();

            // The placement name lets analytics tell tutorial showings apart from normal ones.
            if (_giveRewardWithoutWatchingAd)
            {
                AnalyticsManager.OnAdPopupShown("double_reward_timer_tutorial");
            }
            else
            {
                AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT);
            }

            _OnScreenShown?.Invoke();
        }

        /// <summary>
        /// Runs 1.8 s after show: darkens the rest of the UI, keeps the video button clickable
        /// through the overlay and points the hand at it, then unblocks input even if there is no
        /// darken layer.
        /// </summary>
        private void ShowFtue()
        {
            if (ScreenLayer_Darken._pInstance != null)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);
                ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
                ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
            }
            _giveRewardWithoutWatchingAd = true;
            _screenIsInteractable = true;
            _isWaitingForFtue = false;
        }

        /// <summary>
        /// Tears down the tutorial overlay only while it is showing; complete marks the tutorial
        /// done, so closing with false leaves it unmarked.
        /// </summary>
        private void DisableFTUE(bool complete)
        {
            if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
            {
                ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE, null);
                ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);
                ScreenLayer_Darken._pInstance.EndFlow();
                if (complete)
                {
                    FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.FAST_GIFTS);
                }
            }
        }

        protected override void OnExitScreen()
        {
            base.OnExitScreen();
            if (ThoughtBubble._pIsShowing)
            {
                ThoughtBubble.HideBubble();
            }
        }

        public void ActivateDoubleRewardTimer()
        {
            if (_isWaitingForFtue)
            {
                return;
            }

            if (!_screenIsInteractable)
            {
                return;
            }
            // Runs before the early return below, so the tutorial is marked complete even when
            // double rewards are already active.
            DisableFTUE(true);

            if (MergeManager._pInstance._rewardDoubleAds)
            {
                return;
            }
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

            // The press animation's length delays the fade that the reward path starts.
            _fadeDelay = PlayButtonAnimation(_animationBtnVideo);
            

            // Repeats the overlay teardown if the overlay still reports showing, and in that case
            // also switches back to the watch variant.
            if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
            {
                ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE, null);
                ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);
                ScreenLayer_Darken._pInstance.EndFlow();
                FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.FAST_GIFTS);
                if (_adFreeObj != null && _adWatchObj != null)
                {
                    _adFreeObj.SetActive(false);
                    _adWatchObj.SetActive(true);
                }
            }

            // Tutorial press: grants at once without an ad and clears the flag, so that a later
            // non-tutorial visit needs a video.
            if (_giveRewardWithoutWatchingAd)
            {
                AnalyticsManager.OnAdPopupClicked("double_reward_timer_tutorial", "watch_ad");
                _giveRewardWithoutWatchingAd = false;
                _screenIsInteractable = true;
                RewardPlayerFastFreeGifts();
            }
            else
            {
                AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad");

                
                if (AdFacade._pInstance != null)
                {
                    // If no video is loaded or the no-ad flag is forced, the no-advert popup opens
                    // if it is not already up and the method stops; input stays enabled.
                    if (!AdFacade._pInstance._pRewardVideoReady || GameData._pInstance._forceNoAdFoundProcedure)
                    {
                        _hasRVNotReady = true;
                        if (Screen_NoAdvert._pInstance != null && !Screen_NoAdvert._pInstance._pIsShowing)
                        {
                            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                        }
                        return;
                    }
                    
                }

                // Input stays blocked while the ad plays; the video's answer unlocks it, so a
                // video closed early lets the player try again or close.
                _screenIsInteractable = false;
                ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
            }
        }

        /// <summary>
        /// Callback from the ad call: input is enabled again in either case, and the reward is
        /// granted only when rewarded is true.
        /// </summary>
        private void OnRewardVideoContinue(bool rewarded)
        {
            _screenIsInteractable = true;

            if (rewarded)
            {
                RewardPlayerFastFreeGifts();
            }
        }

        public void RewardPlayerFastFreeGifts(bool watchedAdd = true)
        {
            // Guards against a second grant while double rewards are already running.
            if (MergeManager._pInstance._rewardDoubleAds)
            {
                return;
            }

            ScreenInRoom._pInstance.ActivateDoubleRewards();

            
            // The banner is opened only if it is not already up, but its fast-gifts layout is
            // always set.
            if (ScreenRewardBanner._pInstance != null)
            {
                if (!ScreenRewardBanner._pInstance._pIsShowing)
                {
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenRewardBanner._pInstance);
                }
                
                ScreenRewardBanner._pInstance.SetupRewardBanner(ScreenRewardBanner.eBannerType.FAST_GIFTS);

            }
            
            // Starts the fade-out in Update. The gems path sets _fadeDelay after this call, which
            // still applies because Update reads it on the next frame.
            _exit = true;
            _OnRewardGiven?.Invoke();
        }

        public void BtnUseGemsForFastGiftsPressed()
        {
            if (_exit)
            {
                return;
            }
            if (_isWaitingForFtue)
            {
                return;
            }

            if (ControllerFtue._pFtueActive)
            {
                return;
            }

            if (!_screenIsInteractable)
            {
                return;
            }

            if (MergeManager._pInstance._rewardDoubleAds)
            {
                return;
            }

            if (GameData._pInstance == null)
            {
                return;
            }

            // Example: a cost of 20 with 15 gems fails. It plays the fail sound, logs the
            // shortfall and, if the feature is allowed, opens the premium shop at element 1;
            // nothing is spent.
            if (ControllerCurrency._pGems < GameData._pInstance._pGemsCostDoubleRewardAd)
            {
                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");
                }
                AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pGemsCostDoubleRewardAd, eEventReasonCurrencyHardSpend.DOUBLE_REWARD_TIMER);
                if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM) && Screen_PremiumShop._pInstance != null)
                {
                    Screen_PremiumShop._OnSnapToElementIndex?.Invoke(1);
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
                }
                return;
            }
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
            }
            // The check for already-active double rewards returned earlier, so gems are only
            // removed when the grant goes ahead.
            ControllerCurrency.GemsRemove(GameData._pInstance._pGemsCostDoubleRewardAd, eEventReasonCurrencyHardSpend.DOUBLE_REWARD_TIMER, out eEventCurrencyType currencyType);
            RewardPlayerFastFreeGifts(false);
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency");
            _fadeDelay = PlayButtonAnimation(_animationBtnGems);
        }

        /// <summary>
        /// Closes the no-advert popup if it is showing, then grants the reward without an ad.
        /// </summary>
        private void OnNoAdClaimedPressed()
        {
            if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing)
            {
                Screen_NoAdvert._pInstance.EndFlow();
            }
            
            RewardPlayerFastFreeGifts(false);
        }
        /// <summary>
        /// Claims the back press even when it is then ignored, so no later handler acts on it;
        /// during the GIFT_AD_BAR tutorial stage, back does nothing.
        /// </summary>
        protected override void OnDeviceBackButtonPressed(ref bool isHandled)
        {
            if (isHandled)
            {
                return;
            }
            isHandled = true;

            if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.GIFT_AD_BAR)
            {
                return;
            }
            CloseRewardTimerPanel_OnClick(null);
        }

        public void CloseRewardTimerPanel_OnClick(GameObject closeBtn)
        {
            // Ignored while the tutorial delay runs, during a video, or once exiting. Otherwise it
            // ends the overlay without marking the tutorial complete and fades out after the close
            // animation.
            if (_isWaitingForFtue)
            {
                return;
            }

            if (!_screenIsInteractable)
            {
                return;
            }
            if (_exit)
            {
                return;
            }
            DisableFTUE(false);
            _fadeDelay = PlayButtonAnimation(_animationBtnClose);
            _exit = true;

            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiBack");
            }

            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close");
        }
    #endregion
}
