/*
 * Runs a daily reward spinner screen: on show it resets its visuals, has DailyRewardManager
 * generate new rewards, fills the reward labels, and picks between a free tutorial spin and the ad
 * button. A spin is paid for in one of four ways: the tutorial spin, a watched reward video, the
 * no-ad fallback, or gems. Each path ends in Spin, which takes the reward from
 * DailyRewardManager.UpdateReward, tells the animator where to land, and counts down a random
 * duration in Update. When the spinner's event handler reports the finish, a short delay passes
 * and ClaimReward is shown; claiming grants the reward and unlocks the screen.
 * _screenIsInteractable and _isWaitingForFtue gate every button, and closing fades the container
 * to zero before EndFlow runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameDefines;
using PrinoLix.Ads;

public class Screen_DailyReward : ScreenBaseProject
{
    /// <summary>
    /// Placement name sent with every ad popup analytics event and with the reward video request;
    /// the tutorial path reports "spinner_tutorial" instead.
    /// </summary>
    private const string ANALYTICS_AD_PLACEMENT = "spinner";
    private const string ANALYTICS_AD_LOCATION = "main_screen";
    /// <summary>
    /// Spin draws its spin length between these two bounds in seconds, and UpdateSpin counts it
    /// down before firing the animator's Stop trigger.
    /// </summary>
    private const float SPIN_DURATION_MIN = 1.75f;
    private const float SPIN_DURATION_MAX = 2.75f;

    /// <summary>
    /// Set in Awake, so the latest awakened instance is the one the static accessor returns.
    /// </summary>
    private static Screen_DailyReward _instance;
    /// <summary>
    /// False on each show until EnableCloseScreen runs 0.9 seconds later; it gates OnBtnClose and
    /// the close text fade.
    /// </summary>
    private bool _canCloseScreen;
    /// <summary>
    /// Seconds left before the Stop trigger; only read while _isSpinning is true.
    /// </summary>
    private float _spinDuration;
    private bool _isSpinning;
    /// <summary>
    /// Reward picked by the latest Spin; OnClaimedReward grants nothing when it is INVALID.
    /// </summary>
    private DailyRewardManager.eRewardType _currentReward;
    /// <summary>
    /// True from OnShowScreen; OnBtnClose clears it, and Update then fades the container out and
    /// calls EndFlow once alpha reaches zero.
    /// </summary>
    private bool _showScreen;
    /// <summary>
    /// Main input lock: cleared while a spin, a video or the tutorial delay is pending, and set
    /// again by OnClaimedReward, ShowFtue or a skipped video.
    /// </summary>
    private bool _screenIsInteractable;
    /// <summary>
    /// Banner intro clock, started at -0.2 on show and clamped to 0..1 by UpdateAnimations.
    /// </summary>
    private float _screenAnimTime;
    private float _screenAnimLength = 1.0f;
    /// <summary>
    /// Set by OnSpinFinished; Update counts _showRewardDelay down to zero, then shows ClaimReward
    /// once and clears _showReward.
    /// </summary>
    private float _showRewardDelay;
    private bool _showReward;
    /// <summary>
    /// True while the tutorial grants a spin without an ad; OnBtnWatchVideo clears it when it uses
    /// that spin.
    /// </summary>
    private bool _giveRewardWithoutWatchingAd;
    /// <summary>
    /// Refreshed every Update from the reachability verifier and kept at its last value when there
    /// is no verifier.
    /// </summary>
    private bool _hasInternet = false;
    /// <summary>
    /// True from the tutorial setup in OnShowScreen until ShowFtue runs 1.8 seconds later; all
    /// three button handlers and the no-ad handler return early meanwhile.
    /// </summary>
    private bool _isWaitingForFtue;
    /// <summary>
    /// Set when a video was asked for but none was ready; it keeps the watch button disabled until
    /// the next show clears it.
    /// </summary>
    private bool _hasRVNotReady;
    /// <summary>
    /// Both payment fields are stored by Spin and passed on when OnClaimedReward grants the reward,
    /// so analytics record how the spin was paid for.
    /// </summary>
    private eEventReasonNomCreate _paymentMethod1;
    private eEventCurrencyType _paymentMethod2;

    /// <summary>
    /// Maps each reward to the animator's RewardId integer. Spin indexes this with the result of
    /// UpdateReward, so a reward type missing here throws KeyNotFoundException.
    /// </summary>
    private Dictionary<DailyRewardManager.eRewardType, int> _rewardAnimDict = new Dictionary<DailyRewardManager.eRewardType, int>
    {
        { DailyRewardManager.eRewardType.GEMS, 0 },
        { DailyRewardManager.eRewardType.COINS_LARGE, 1 },
        { DailyRewardManager.eRewardType.CRATES_PREMIUM, 2 },
        { DailyRewardManager.eRewardType.CRATES_REGULAR, 3 },
        { DailyRewardManager.eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD, 4 },
        { DailyRewardManager.eRewardType.COINS_SMALL, 5 }
    };

    /// <summary>
    /// Scene references wired in the inspector; most uses check them for null first.
    /// </summary>
    [SerializeField]
    private GameObject _adFreeObj = null;
    [SerializeField]
    private GameObject _adWatchObj = null;
    [SerializeField]
    private GameObject _timerObj = null;
    [SerializeField]
    private TMP_Text _timerText = null;
    [SerializeField]
    private TMP_Text _remainingSpinsText = null;
    [SerializeField]
    private GameObject _freeSpinButton = null;
    [SerializeField]
    private TMP_Text _gemCostText = null;
    [SerializeField]
    private CanvasGroup _gemButtonCanvasGroup = null;
    [SerializeField]
    private TMP_Text _spinsAvailableText = null;
    [SerializeField]
    private Animation _btnVideoAnim = null;
    [SerializeField]
    private Animation _btnGemsAnim = null;
    [SerializeField]
    private Animator _spinnerAnimator = null;
    [SerializeField]
    private TMP_Text _coinsLargeText = null;
    [SerializeField]
    private TMP_Text _gemsText = null;
    [SerializeField]
    private TMP_Text _coinsSmallText = null;
    [SerializeField]
    private TMP_Text _presentPremiumText = null;
    [SerializeField]
    private TMP_Text _presentRegularText = null;
    [SerializeField]
    private TMP_Text _speedBoostText = null;
    [SerializeField]
    private SpinnerEventHandler _spinnerEventHandler = null;
    [SerializeField]
    private CanvasGroup _containerCanvasGroup = null;
    [SerializeField]
    private RectTransform _bannerTrans = null;
    [SerializeField]
    private Image _bannerImage = null;
    [SerializeField]
    private RectTransform _bannerTextTrans = null;
    [SerializeField]
    private TMP_Text _bannerTextText = null;
    [SerializeField]
    private AnimationCurve _bannerScaleAnim = null;
    [SerializeField]
    private AnimationCurve _bannerAlphaAnim = null;
    [SerializeField]
    private AnimationCurve _bannerTextScaleAnim = null;
    [SerializeField]
    private AnimationCurve _bannerTextAlphaAnim = null;
    [SerializeField]
    private AnimationCurve _rewardScaleAnim = null;
    [SerializeField]
    private AnimationCurve _rewardAlphaAnim = null;
    [SerializeField]
    private ClaimReward _claimReward = null;
    [SerializeField]
    private Button _watchVideoButton = null;
    [SerializeField]
    private CanvasGroup _videoButtonCanvas = null;
    [SerializeField]
    private TMP_Text _closeText = null;
    [SerializeField]
    private ParticleSystem _pfxGoldPresent = null;
    [SerializeField]
    private Button _gemsButton = null;

    /// <summary>
    /// Static accessor for the instance registered in Awake.
    /// </summary>
    public static Screen_DailyReward _pInstance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Registers the instance and subscribes to the spin-finished and claimed events; OnDestroy
    /// removes the same two handlers.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _instance = this;

        if (_spinnerEventHandler != null)
        {
            _spinnerEventHandler._OnSpinFinished += OnSpinFinished;
        }

        if (_claimReward != null)
        {
            _claimReward._OnClaimed += OnClaimedReward;
        }

        if (_pfxGoldPresent != null)
        {
            // The gold particles start hidden; OnSpinFinished shows them only for the two large
            // rewards.
            _pfxGoldPresent.gameObject.SetActive(false);
            _pfxGoldPresent.Stop();
        }
    }

    /// <summary>
    /// Grants the stored reward using amounts read from DailyRewardManager at claim time, then
    /// unlocks the screen and resets the spinner for the next spin.
    /// </summary>
    private void OnClaimedReward()
    {
        if (_currentReward != DailyRewardManager.eRewardType.INVALID)
        {
            DailyRewardManager drmPInstance = DailyRewardManager._pInstance;

            switch (_currentReward)
            {
                case DailyRewardManager.eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
                    // The speed boost reward adds to the spell's timed effect, using the same
                    // amount that OnShowScreen shows as a number of seconds.
                    ControllerSpells._pInstance.AddBezerkerTime(drmPInstance._pSpeedBoostSpinnerAmount);
                    break;

                case DailyRewardManager.eRewardType.GEMS:
                    ControllerCurrency.GemsAdd(drmPInstance._pGemsSpinnerAmount, eEventReasonCurrencyHardGain.DAILY_REWARD, _paymentMethod2);
                    break;

                case DailyRewardManager.eRewardType.CRATES_REGULAR:

                    // Crate rewards are granted only when a MergeManager exists; otherwise that
                    // case grants nothing but still unlocks below.
                    if (MergeManager._pInstance != null)
                    {
                        MergeManager._pInstance.GiveCrates((int)drmPInstance._pCratesRegularSpinnerAmount, MergeSlot.eGiftType.FREE, _paymentMethod1, eEventPlacementNewNom.SPINNER);
                    }
                    break;

                case DailyRewardManager.eRewardType.COINS_LARGE:
                    ControllerCurrency.CoinsAdd(drmPInstance._pCoinsLargeSpinnerAmount, eEventReasonCurrencySoftGain.DAILY_REWARD, _paymentMethod2);
                    break;

                case DailyRewardManager.eRewardType.COINS_SMALL:
                    ControllerCurrency.CoinsAdd(drmPInstance._pCoinsSmallSpinnerAmount, eEventReasonCurrencySoftGain.DAILY_REWARD, _paymentMethod2);
                    break;

                case DailyRewardManager.eRewardType.CRATES_PREMIUM:

                    if (MergeManager._pInstance != null)
                    {
                        MergeManager._pInstance.GiveCrates((int)drmPInstance._pCratesPremiumSpinnerAmount, MergeSlot.eGiftType.PREMIUM, _paymentMethod1, eEventPlacementNewNom.SPINNER);
                    }
                    break;
            }
        }

        _screenIsInteractable = true;
        // The animator is reset directly, without a null check, unlike the reset in OnShowScreen.
        _spinnerAnimator.SetTrigger("Reset");
    }

    /// <summary>
    /// Called by the spinner's event handler when the stop animation ends. It re-enables the
    /// buttons, though input stays locked through _screenIsInteractable until the reward is
    /// claimed.
    /// </summary>
    private void OnSpinFinished()
    {
        if (_watchVideoButton != null)
        {
            _watchVideoButton.interactable = true;
        }

        if (_gemsButton != null)
        {
            _gemsButton.interactable = true;
        }

        _showReward = true;
        // The claim popup normally appears 0.4 seconds after the stop; premium crates and large
        // coins wait 2.5 seconds while the gold particles play.
        _showRewardDelay = 0.4f;

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("DailySpinnerReward");

            //stop the spinning sounds
            SoundFacade._pInstance.StopAllLoopingAudioByGroupName("DailySpinnerLoop");
        }

        if (_currentReward == DailyRewardManager.eRewardType.CRATES_PREMIUM ||
                _currentReward == DailyRewardManager.eRewardType.COINS_LARGE)
        {
            _showRewardDelay = 2.5f;
            if (_pfxGoldPresent != null)
            {
                _pfxGoldPresent.gameObject.SetActive(true);
                _pfxGoldPresent.Play();
            }
        }
    }

    /// <summary>
    /// Unsubscribes the handlers added in Awake so the spinner and claim components keep no
    /// references to a destroyed screen.
    /// </summary>
    private void OnDestroy()
    {
        if (_spinnerEventHandler != null)
        {
            _spinnerEventHandler._OnSpinFinished -= OnSpinFinished;
        }

        if (_claimReward != null)
        {
            _claimReward._OnClaimed -= OnClaimedReward;
        }
    }

    /// <summary>
    /// Per frame, in this order: refresh reachability and the watch button, run the reward delay,
    /// update the timer, free spin and spin countdown, play the banner intro, then fade the gem
    /// button, container and close text.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Nothing below runs without the manager; UpdateTimer and UpdateFreeSpinButton dereference
        // it without their own check.
        if (DailyRewardManager._pInstance == null)
        {
            return;
        }

        if (InternetReachabilityVerifier.Instance != null)
        {
            _hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
        }

        // The watch button state is only managed while the ad variant is active, not the tutorial
        // free variant.
        if (_adWatchObj != null && _adWatchObj.activeSelf)
        {
            if(_screenIsInteractable == false)
            {
                if (_videoButtonCanvas != null && _watchVideoButton != null)
                {
                    _watchVideoButton.interactable = false;
                }
            }
            else
            {
                if (_videoButtonCanvas != null && _watchVideoButton != null)
                {
                    // While unlocked, the button needs a verified connection and no earlier
                    // missing video in this showing.
                    _watchVideoButton.interactable = _hasInternet && !_hasRVNotReady;
                }
            }
        }

        if (_showReward == true)
        {
            // Clamped at zero; for example, a 0.4 second delay at 60 fps reaches zero after about
            // 24 frames, and then the claim popup is shown once.
            _showRewardDelay = MathProject.Max(_showRewardDelay - Time.deltaTime, 0);
            if (_showRewardDelay <= 0)
            {
                _showReward = false;

                if (_claimReward != null)
                {
                    _claimReward.Show(_currentReward);
                }
            }
        }

        UpdateTimer();
        UpdateFreeSpinButton();
        UpdateSpin();
        UpdateAnimations();

        if (_gemsButton != null)
        {
            if (_screenIsInteractable == true && _gemButtonCanvasGroup != null)
            {
                // Dimmed to half alpha when the player cannot afford a spin; the button still
                // takes clicks and OnBtnUseGems rejects them. The alpha is left unchanged while
                // the screen is locked.
                _gemButtonCanvasGroup.alpha = ControllerCurrency._pGems >= DailyRewardManager._pInstance._pGemsCost ? 1.0f : 0.5f;
            }
        }

        if (_containerCanvasGroup != null)
        {
            if (_showScreen == true)
            {
                // A rate of 4 per second takes the container from 0 to full alpha in 0.25 seconds;
                // the fade out on close takes the same time.
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);
                if (MathProject.Approximately(_containerCanvasGroup.alpha, 0.0f) == true)
                {
                    // Hiding finishes only once the fade out has reached approximately zero alpha.
                    EndFlow();
                }
            }
        }

        if (_closeText != null)
        {
            // The close text appears only when closing is both allowed and unlocked, fading at 2
            // per second, so a full fade takes 0.5 seconds.
            if (_canCloseScreen == true && _screenIsInteractable == true)
            {
                Color col = _closeText.color;
                col.a = Mathf.MoveTowards(col.a, 1.0f, 2.0f * Time.deltaTime);
                _closeText.color = col;
            }
            else
            {
                Color col = _closeText.color;
                col.a = Mathf.MoveTowards(col.a, 0.0f, 2.0f * Time.deltaTime);
                _closeText.color = col;
            }
        }
    }

    /// <summary>
    /// Plays the banner intro by sampling four curves. t is computed before the clock advances, so
    /// each frame shows the pose for the previous frame's time. The clamp keeps the clock between 0
    /// and _screenAnimLength after the first frame.
    /// </summary>
    private void UpdateAnimations()
    {
        float t = _screenAnimTime / _screenAnimLength;

        _screenAnimTime = Mathf.Clamp(_screenAnimTime + Time.deltaTime, 0, _screenAnimLength);

        if (_bannerTrans != null)
        {
            float scale = _bannerScaleAnim.Evaluate(t);
            _bannerTrans.localScale = new Vector3(scale, scale, scale);
        }

        if (_bannerImage != null)
        {
            Color col = _bannerImage.color;
            col.a = _bannerAlphaAnim.Evaluate(t);
            // The color is written only when the sampled alpha differs, so a finished curve causes
            // no further color writes.
            if (_bannerImage.color != col)
            {
                _bannerImage.color = col;
            }
        }

        if (_bannerTextTrans != null)
        {
            float scale = _bannerTextScaleAnim.Evaluate(t);
            _bannerTextTrans.localScale = new Vector3(scale, scale, scale);
        }

        if (_bannerTextText != null)
        {
            Color col = _bannerTextText.color;
            col.a = _bannerTextAlphaAnim.Evaluate(t);
            if (_bannerTextText.color != col)
            {
                _bannerTextText.color = col;
            }
        }
    }

    /// <summary>
    /// Resets all per-showing state, regenerates and labels the rewards, and picks the tutorial or
    /// ad variant of the watch button. The closing is enabled by a delayed call after 0.9 seconds.
    /// </summary>
    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        if (_watchVideoButton != null)
        {
            _watchVideoButton.interactable = true;
        }

        if (_gemsButton != null)
        {
            _gemsButton.interactable = true;
        }

        if (_btnGemsAnim != null && _btnVideoAnim != null)
        {
            // The button press animations are rewound and their scale set back to one, so a press
            // from the last showing does not carry over.
            _btnGemsAnim.Rewind();
            _btnGemsAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

            _btnVideoAnim.Rewind();
            _btnVideoAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        if (_containerCanvasGroup != null)
        {
            _containerCanvasGroup.alpha = 0;
        }

        // The negative start is read by UpdateAnimations as the banner's first sample before the
        // clamp to zero.
        _screenAnimTime = -0.2f;
        _showScreen = true;
        _screenIsInteractable = true;
        _hasRVNotReady = false;

        _canCloseScreen = false;

        if (_closeText != null)
        {
            Color col = _closeText.color;
            col.a = 0;
            _closeText.color = col;
        }

        if (_pfxGoldPresent != null)
        {
            _pfxGoldPresent.Stop();
            _pfxGoldPresent.gameObject.SetActive(false);
        }

        if (_spinnerAnimator != null)
        {
            _spinnerAnimator.SetTrigger("Reset");
        }

        // Red is the fallback currency color when GameData is absent.
        Color currencyColour = Color.red;
        if (GameData._pInstance != null)
        {
            currencyColour = GameData._pInstance._pCurrencyColour;
        }

        if (DailyRewardManager._pInstance != null)
        {
            DailyRewardManager drmPInstance = DailyRewardManager._pInstance;

            if (_gemCostText != null)
            {
                _gemCostText.text = drmPInstance._pGemsCost.ToString();
            }

            // New rewards are generated before the loop so the labels show the amounts that spins
            // in this showing will grant.
            drmPInstance.GenerateNewRewards();

            // Loops over integer values 0 up to the name count minus two and casts each to a
            // reward type; with seven names, i runs 0 through 5. Which labels get filled depends
            // on the enum's numbering.
            int maxItterationCount = Enum.GetNames(typeof(DailyRewardManager.eRewardType)).Length - 1;

            for (int i = 0; i < maxItterationCount; i++)
            {
                DailyRewardManager.eRewardType tmp = (DailyRewardManager.eRewardType)i;
                if (tmp != DailyRewardManager.eRewardType.INVALID)
                {
                    switch (tmp)
                    {
                        case DailyRewardManager.eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
                            if (_speedBoostText != null)
                            {
                                // The speed boost amount is read as whole seconds and shown in the
                                // shared time format.
                                TimeSpan t = new TimeSpan(0, 0, (int)drmPInstance._pSpeedBoostSpinnerAmount);
                                _speedBoostText.text = GlobalDefines.TimeSpanToFormattedString(t);
                            }
                            break;
                        case DailyRewardManager.eRewardType.GEMS:
                            if (_gemsText != null)
                            {
                                _gemsText.text = drmPInstance._pGemsSpinnerAmount.ToString();
                            }
                            break;
                        case DailyRewardManager.eRewardType.CRATES_REGULAR:
                            if (_presentRegularText != null)
                            {
                                _presentRegularText.text = drmPInstance._pCratesRegularSpinnerAmount.ToString();
                            }
                            break;
                        case DailyRewardManager.eRewardType.COINS_LARGE:
                            if (_coinsLargeText != null)
                            {
                                _coinsLargeText.text = GlobalDefines.DoubleToFormattedString(drmPInstance._pCoinsLargeSpinnerAmount, currencyColour);
                            }
                            break;
                        case DailyRewardManager.eRewardType.COINS_SMALL:
                            if (_coinsSmallText != null)
                            {
                                _coinsSmallText.text = GlobalDefines.DoubleToFormattedString(drmPInstance._pCoinsSmallSpinnerAmount, currencyColour);
                            }
                            break;
                        case DailyRewardManager.eRewardType.CRATES_PREMIUM:
                            if (_presentPremiumText != null)
                            {
                                _presentPremiumText.text = drmPInstance._pCratesPremiumSpinnerAmount.ToString();
                            }
                            break;
                    }
                }
            }
        }

        // The ad variant is the default; the tutorial check below can swap it for the free
        // variant.
        if (_adFreeObj != null && _adWatchObj != null)
        {
            _adFreeObj.SetActive(false);
            _adWatchObj.SetActive(true);
        }

        // For the tutorial, the screen locks and shows the free variant, then waits 1.8 seconds
        // for ShowFtue to point at the watch button.
        if (FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.DAILY_REWARDS))
        {
            _giveRewardWithoutWatchingAd = true;
            _screenIsInteractable = false;
            if (_adFreeObj != null && _adWatchObj != null)
            {
                _adFreeObj.SetActive(true);
                _adWatchObj.SetActive(false);
            }

            _isWaitingForFtue = true;
            Invoke("ShowFtue", 1.8f);
        }

        if (_giveRewardWithoutWatchingAd == true)
        {
            AnalyticsManager.OnAdPopupShown("spinner_tutorial", null);
        }
        else
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, null);
        }

        // Payment methods are reset to their free defaults until a Spin stores the real ones.
        _paymentMethod1 = eEventReasonNomCreate.NULL;
        _paymentMethod2 = eEventCurrencyType.FREE;

        //start timer for showing close text & button
        Invoke("EnableCloseScreen", 0.9f);
    }

    /// <summary>
    /// The device back button acts as the close button and marks the event handled, even when
    /// OnBtnClose's gates reject the close.
    /// </summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled == true) { return; }

        OnBtnClose();

        isHandled = true;
    }

    private void EnableCloseScreen()
    {
        _canCloseScreen = true;
    }

    /// <summary>
    /// Shows the darkening overlay with the watch button kept clickable and the tutorial hand
    /// pointed at it, then ends the wait and unlocks input.
    /// </summary>
    private void ShowFtue()
    {
        if (ScreenLayer_Darken._pInstance != null)
        {
            ScreenFacade.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);

            ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
        }

        _screenIsInteractable = true;
        _isWaitingForFtue = false;
    }

    /// <summary>
    /// Grants a spin when no ad can be shown, after closing the no-ad popup. The unlock comes
    /// before Spin, which locks the screen again until the reward is claimed.
    /// </summary>
    private void OnNoAdClaimedPressed()
    {
        if(_isWaitingForFtue == true) { return; }

        //dismiss No Ad Available popup
        if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing)
        {
            // Only a popup that is still showing is dismissed.
            Screen_NoAdvert._pInstance.EndFlow();
        }

        _screenIsInteractable = true;
        //use the spin and receive the reward
        DailyRewardManager._pInstance.UseSpin();
        // Recorded as a no-ad spin paid by advert for the grant analytics.
        Spin(eEventReasonNomCreate.NO_AD, eEventCurrencyType.ADVERT);
    }

    /// <summary>
    /// Stops the countdown so a pending Stop trigger never fires after the screen has left.
    /// </summary>
    protected override void OnExitScreen()
    {
        base.OnExitScreen();

        _spinnerAnimator.SetTrigger("Reset");
        _isSpinning = false;
    }

    /// <summary>
    /// Shows or hides the free spin timer as the manager decides and copies its countdown string
    /// each frame.
    /// </summary>
    private void UpdateTimer()
    {
        if (_timerObj == null)
        {
            return;
        }

        if (_timerText == null)
        {
            return;
        }

        _timerObj.SetActive(DailyRewardManager._pInstance._pShowTimer);
        _timerText.text = DailyRewardManager._pTimeUntilFreeSpinString;
    }

    /// <summary>
    /// Starts one spin: it locks the buttons and input, asks the manager for the reward, and starts
    /// the animator landing on that reward's id. The payment methods are kept for OnClaimedReward.
    /// </summary>
    private void Spin(eEventReasonNomCreate paymentMethod1, eEventCurrencyType paymentMethod2)
    {
        if (DailyRewardManager._pInstance == null)
        {
            return;
        }

        if (_watchVideoButton != null)
        {
            _watchVideoButton.interactable = false;
        }

        if (_gemsButton != null)
        {
            _gemsButton.interactable = false;
        }

        // The reward is decided before the animation starts, so the wheel only visualises a result
        // that is already fixed.
        _currentReward = DailyRewardManager._pInstance.UpdateReward();
        int id = _rewardAnimDict[_currentReward];

        // Random.Range with float bounds includes both ends, so the spin lasts between 1.75 and
        // 2.75 seconds.
        _spinDuration = UnityEngine.Random.Range(SPIN_DURATION_MIN, SPIN_DURATION_MAX);
        _isSpinning = true;

        _screenIsInteractable = false;

        _paymentMethod1 = paymentMethod1;
        _paymentMethod2 = paymentMethod2;

        if (_spinnerAnimator != null)
        {
            // Reset comes before setting RewardId and Start, so a new spin begins from the idle
            // state.
            _spinnerAnimator.SetTrigger("Reset");
            _spinnerAnimator.SetInteger("RewardId", id);
            _spinnerAnimator.SetTrigger("Start");
        }

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayLoopingSFX("DailySpinnerLoop");
        }
    }

    /// <summary>
    /// Shows the free spin button only while the manager reports free spins, and labels the count
    /// against a fixed total of 3.
    /// </summary>
    private void UpdateFreeSpinButton()
    {
        if (_freeSpinButton == null)
        {
            return;
        }

        _freeSpinButton.SetActive(DailyRewardManager._pInstance._pHasFreeSpins);

        if (_spinsAvailableText != null)
        {
            _spinsAvailableText.text = DailyRewardManager._pInstance._pFreeSpinAmount + "/3";
        }
    }

    /// <summary>
    /// Counts the spin length down; at zero it fires Stop once and clears the flag, and the spinner
    /// event handler later reports the finish.
    /// </summary>
    private void UpdateSpin()
    {
        if (!_isSpinning)
        {
            return;
        }

        _spinDuration -= Time.deltaTime;
        if (_spinDuration <= 0.0f)
        {
            _spinnerAnimator.SetTrigger("Stop");
            _isSpinning = false;
        }
    }

    /// <summary>
    /// In tutorial mode this spins for free. Otherwise it logs the click and either shows the
    /// no-ad popup or locks the screen and plays a reward video; the spin begins in
    /// OnRewardVideoContinue once the video is watched to its end.
    /// </summary>
    public void OnBtnWatchVideo()
    {
        if(_isWaitingForFtue == true) { return; }

        if (!_screenIsInteractable)
        {
            return;
        }

        if (_btnVideoAnim != null)
        {
            _btnVideoAnim.Play();
        }

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        //remove FTUE
        if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing == true)
        {
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE);
            ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);

            ScreenLayer_Darken._pInstance.EndFlow();
            FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.DAILY_REWARDS);

            if (_adFreeObj != null && _adWatchObj != null)
            {
                _adFreeObj.SetActive(false);
                _adWatchObj.SetActive(true);
            }
        }

        if (DailyRewardManager._pInstance == null)
        {
            return;
        }

        // The tutorial spin costs nothing and plays no ad, and it clears its flag so the next
        // press uses the ad path.
        if (_giveRewardWithoutWatchingAd == true)
        {
            AnalyticsManager.OnAdPopupClicked("spinner_tutorial", "watch_ad", null);
            _giveRewardWithoutWatchingAd = false;
            _screenIsInteractable = true;

            //use the spin and receive the reward;
            DailyRewardManager._pInstance.UseSpin();
            Spin(eEventReasonNomCreate.FREE, eEventCurrencyType.FREE);
        }
        else
        {
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad", null);

            // When AdFacade is missing, this check is skipped and the video is requested anyway;
            // GameData's flag forces the no-ad path for testing the fallback.
            if (AdFacade._pInstance != null && (AdFacade._pInstance._pRewardVideoReady == false || GameData._pInstance._forceNoAdFoundProcedure == true))
            {
                // Set before the popup so Update disables the watch button for the rest of this
                // showing.
                _hasRVNotReady = true;

                if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing == false)
                {
                    ScreenFacade.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                }

                return;
            }

            _screenIsInteractable = false;
            // A video closed early unlocks the screen again so the player can retry or close.
            ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
        }
    }

    /// <summary>
    /// Video callback: a fully watched video uses a spin and starts it as an ad payment; any other
    /// result only unlocks the screen.
    /// </summary>
    private void OnRewardVideoContinue(bool rewarded)
    {
        if (rewarded)
        {
            //use the spin and receive the reward
            DailyRewardManager._pInstance.UseSpin();
            Spin(eEventReasonNomCreate.ADS, eEventCurrencyType.ADVERT);
        }
        else
        {
            _screenIsInteractable = true;
        }
    }

    /// <summary>
    /// Buys a spin with gems after the same gates as the other buttons. It removes the gems and
    /// passes the payment type that GemsRemove reports to Spin. This path does not call UseSpin.
    /// </summary>
    public void OnBtnUseGems()
    {
        if(_isWaitingForFtue == true) { return; }

        if (!_screenIsInteractable)
        {
            return;
        }

        if (DailyRewardManager._pInstance == null)
        {
            return;
        }

        if (ControllerCurrency._pGems < DailyRewardManager._pInstance._pGemsCost)
        {
            // When the player cannot afford it, only a lacking-gems analytics event is sent and
            // nothing is spent.
            AnalyticsManager.OnGemsLacking((int)DailyRewardManager._pInstance._pGemsCost, eEventReasonCurrencyHardSpend.DAILY_REWARD);
            return;
        }

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency", null);

        eEventCurrencyType paymentMethod;
        ControllerCurrency.GemsRemove(DailyRewardManager._pInstance._pGemsCost, eEventReasonCurrencyHardSpend.DAILY_REWARD, out paymentMethod);

        if (_btnGemsAnim != null)
        {
            _btnGemsAnim.Play();
        }

        Spin(eEventReasonNomCreate.HARD_CURRENCY, paymentMethod);
    }

    /// <summary>
    /// Starts the close only when there is no tutorial wait, the screen is unlocked, the 0.9 second
    /// delay has passed and no darkening overlay shows; Update then fades out and ends the flow.
    /// </summary>
    public void OnBtnClose()
    {
        if(_isWaitingForFtue == true) { return; }


        if (!_screenIsInteractable)
        {
            return;
        }

        if (_canCloseScreen == false)
        {
            return;
        }

        if (ScreenLayer_Darken._pInstance._pIsShowing == true)
        {
            return;
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close", null);
        _showScreen = false;
    }
}
