/*
 * Shows a reward popup that offers a small monster level for free, or a larger level for watching
 * a reward video or paying gems. OnShowScreen resets the per-show state, picks the two-choice
 * layout or the single layout from GameData._pAdPresentHasFreeReward, computes both levels and may
 * schedule the video-ad tutorial. Update spins the ray graphics, fades the container in while
 * _showScreen is true, and fades it out once _fadeDelay has run down, then calls EndFlow. Every
 * reward path ends in RewardPlayer, which grants at most once per show and clears _showScreen to
 * start the fade-out. A completed video hands the large level to Screen_NommieCollect, while the
 * other paths grant directly through MergeManager and fire _OnRewardGiven.
 */
using UnityEngine;
using UnityEngine.UI;
using DataSaving;
using PrinoLix.Ads;
using System;
using TMPro;

public class Screen_NommieChoice : ScreenBaseProject
{
    /// <summary>
    /// Analytics placement name for every event this popup sends; the tutorial path appends
    /// "_tutorial" to it.
    /// </summary>
    private const string ANALYTICS_AD_PLACEMENT = "adPresent_bonus";
    private const string ANALYTICS_AD_LOCATION = "main_screen";
    /// <summary>
    /// Degrees per second for the first ray layer; the second layer turns the other way at a fixed
    /// 25 degrees per second.
    /// </summary>
    private const float SPEED_ROTATE = 50.0f;

    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one returned by _pInstance.
    /// </summary>
    private static Screen_NommieChoice _instance = null;
    /// <summary>
    /// Static so other code can ask whether a video ad was started from this popup. It is set when
    /// the watch request goes through and cleared when the video answers and on each show.
    /// </summary>
    private static bool _isAdShowing = false;

    //-\/---Exposed To Editor---\/-
    [SerializeField] private CanvasGroup _containerCanvasGroup = null;
    //Nommie Choice
    [SerializeField] private GameObject _adFreeObj = null;
    /// <summary>
    /// The "_Single" fields mirror the two-choice fields for the layout under _nommieSingleTrans,
    /// which offers only the large reward.
    /// </summary>
    [SerializeField] private GameObject _adFreeObj_Single = null;
    [SerializeField] private GameObject _adWatchObj = null;
    [SerializeField] private GameObject _adWatchObj_Single = null;
    [SerializeField] private Button _watchVideoButton = null;
    [SerializeField] private Button _watchVideoButton_Single = null;
    [SerializeField] private Button _gemPurchaseButton = null;
    [SerializeField] private Button _gemPurchaseButton_Single = null;
    [SerializeField] private Animation _animVideoBtn = null;
    [SerializeField] private Animation _animGemsBtn = null;
    [SerializeField] private Animation _animCollectBtn = null;
    [SerializeField] private CanvasGroup _videoButtonCanvas = null;
    [SerializeField] private CanvasGroup _videoButtonCanvas_Single = null;
    [SerializeField] private CanvasGroup _gemButtonCanvas = null;
    [SerializeField] private CanvasGroup _gemButtonCanvas_Single = null;
    [SerializeField] private RectTransform _rewardTrans = null;
    [SerializeField] private TextMeshProUGUI _txtGemCost = null;
    [SerializeField] private Image _imgNomLarge = null;
    [SerializeField] private Image _imgNomLarge_Single = null;
    [SerializeField] private Image _imgLevelBgLarge = null;
    [SerializeField] private Image _imgLevelBgLarge_Single = null;
    [SerializeField] private TextMeshProUGUI _txtLevelLarge = null;
    [SerializeField] private TextMeshProUGUI _txtLevelLarge_Single = null;
    [SerializeField] private Image _imgNomSmall = null;
    [SerializeField] private Image _imgLevelBgSmall = null;
    [SerializeField] private TextMeshProUGUI _txtLevelSmall = null;
    [SerializeField] private RectTransform _rays1Rect = null;
    [SerializeField] private RectTransform _rays2Rect = null;
    [SerializeField] private RectTransform _rays1Rect_Single = null;
    [SerializeField] private RectTransform _rays2Rect_Single = null;
    [SerializeField] private Animation _animScreenIn = null;
    /// <summary>
    /// These buttons are disabled while a video plays so no second reward can be picked, and are
    /// re-enabled on each show and when a video ends without a reward.
    /// </summary>
    [SerializeField] private Button[] _nonAdButtons = null;
    
    //Nommie Single
    [SerializeField] private GameObject _nommieChoiceTrans = null;
    [SerializeField] private GameObject _nommieSingleTrans = null;
    [SerializeField] private TMP_Text _smallNameText = null;
    [SerializeField] private TMP_Text _largeNameText = null;
    [SerializeField] private TMP_Text _largeNameSingleText = null;
    [SerializeField] private TMP_Text _smallGoldPerSecText = null;
    [SerializeField] private TMP_Text _largeGoldPerSecText = null;
    [SerializeField] private TMP_Text _largeGoldPerSecSingleText = null;
    [SerializeField] private TMP_Text _tapText = null;
    //-/\---Exposed To Editor---/\-

    private bool _awarded = false;
    /// <summary>
    /// True makes Update fade the container in; false makes it wait out _fadeDelay, fade out and
    /// close the screen.
    /// </summary>
    private bool _showScreen = false;
    /// <summary>
    /// Seconds Update waits after _showScreen goes false before the fade-out starts, so a button
    /// press animation can be seen.
    /// </summary>
    private float _fadeDelay = 0.0f;
    /// <summary>
    /// Set by ShowFtue; while true, the next video press grants the large reward without playing an
    /// ad.
    /// </summary>
    private bool _giveRewardWithoutWatchingAd = false;
    private Camera _uiCamera = null;
    private bool _hasInternet = true;
    /// <summary>
    /// Chooses which computed level RewardPlayer grants on the direct path; false means the small
    /// level.
    /// </summary>
    private bool _largeReward = false;
    private int _levelNomSmall = 0;
    private int _levelNomLarge = 0;
    private bool _isWatchingAd = false;
    /// <summary>
    /// True from the moment ShowFtue is scheduled until it runs; every input handler returns early
    /// while it is set.
    /// </summary>
    private bool _isWaitingForFtue = false;
    /// <summary>
    /// Becomes true once the fade-in reaches full alpha; it gates tap-to-close, the back button and
    /// the tap hint.
    /// </summary>
    private bool _tapToClose = false;
    private float _tapAlpha = 0.0f;
    /// <summary>
    /// Set when a video press finds no video ready; Update then hides and disables the video button
    /// for the rest of this show.
    /// </summary>
    private bool _hasRVNotReady = false;


    public static Screen_NommieChoice _pInstance
    {
        get { return _instance; }
    }

    public static bool _pIsAdShowing
    {
        get { return _isAdShowing; }
    }

    /// <summary>
    /// Invoked after a direct grant through MergeManager; the collect-screen path does not call it.
    /// </summary>
    public static Action _OnRewardGiven = null;


    //-\/---MonoBehaviour Functions---\/-
    protected override void Awake()
    {
        base.Awake();

        _instance = this;
        // GetComponent is called on the result of Find, so a scene without an object named
        // "UICamera" throws here.
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
    }

    protected override void Update()
    {
        base.Update();

        if (InternetReachabilityVerifier.Instance != null)
        {
            // Only a verified status counts as online, and a missing verifier counts as offline.
            _hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
        }
        else
        {
            _hasInternet = false;
        }

        // Runs every frame, so the watch-video button stays hidden and non-interactive whenever
        // its container is active and there is no verified connection or no ready ad. Anything
        // shown in OnShowScreen is overridden on the next frame.
        if (_adWatchObj != null && _adWatchObj.activeSelf && _videoButtonCanvas != null && _watchVideoButton != null)
        {
            _videoButtonCanvas.alpha = (_hasInternet && !_hasRVNotReady ? 1.0f : 0.0f);
            _watchVideoButton.interactable = _hasInternet && !_hasRVNotReady;
        }

        if (_adWatchObj_Single != null && _adWatchObj_Single.activeSelf && _videoButtonCanvas_Single != null && _watchVideoButton_Single != null)
        {
            _videoButtonCanvas_Single.alpha = (_hasInternet && !_hasRVNotReady ? 1.0f : 0.0f);
            _watchVideoButton_Single.interactable = _hasInternet && !_hasRVNotReady;
        }
        
        if (_rays1Rect != null)
        {
            // Scaling by Time.deltaTime makes the turn rate independent of frame rate: at 60 fps
            // this is 50/60, about 0.83 degrees per frame.
            _rays1Rect.Rotate(0.0f, 0.0f, SPEED_ROTATE * Time.deltaTime);
        }
        if (_rays2Rect != null)
        {
            _rays2Rect.Rotate(0.0f, 0.0f, -25.0f * Time.deltaTime);
        }

        if (_rays1Rect_Single != null)
        {
            _rays1Rect_Single.Rotate(0.0f, 0.0f, SPEED_ROTATE * Time.deltaTime);
        }
        if (_rays2Rect_Single != null)
        {
            _rays2Rect_Single.Rotate(0.0f, 0.0f, -25.0f * Time.deltaTime);
        }

        if (_containerCanvasGroup != null)
        {
            if (_showScreen == true)
            {
                // At 4 alpha units per second a fade from 0 to 1 takes 0.25 s. MoveTowards returns
                // the target exactly on the last step, so the equality test below does reach true.
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);

                if (_containerCanvasGroup.alpha == 1.0f)
                {
                    _tapToClose = true;
                }
            }
            else
            {
                // Counts down and clamps at zero; a 0.5 s delay at 60 fps holds the fade for about
                // 30 frames.
                _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                if (_fadeDelay == 0.0f)
                {
                    _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                    // Once the fade-out has fully finished, the screen closes.
                    if (MathProject.Approximately(_containerCanvasGroup.alpha, 0.0f))
                    {
                        EndFlow();
                    }
                }
            }
        }

        UpdateTap();
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // The instance is reused between shows, so every per-show flag is reset here before
        // anything reads it.
        _largeReward = false;
        _awarded = false;
        _showScreen = true;
        _isWatchingAd = false;
        _tapToClose = false;
        _tapAlpha = 0.0f;
        _hasRVNotReady = false;

        if (_nommieChoiceTrans != null && _nommieSingleTrans != null)
        {
            // True shows the two-choice layout; false shows the single layout with only the large
            // reward.
            _nommieChoiceTrans.SetActive(GameData._pInstance._pAdPresentHasFreeReward);
            _nommieSingleTrans.SetActive(!GameData._pInstance._pAdPresentHasFreeReward);
        }

        if (_nonAdButtons != null)
        {
            for (int i = 0; i < _nonAdButtons.Length; i++)
            {
                _nonAdButtons[i].interactable = true;
            }
        }

        // Rewinding and resetting the scale keeps a press animation from the previous show from
        // leaving a button mid-animation or scaled.
        if (_animGemsBtn != null)
        {
            _animGemsBtn.Rewind();
            _animGemsBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        if(_animVideoBtn != null)
        {
            _animVideoBtn.Rewind();
            _animVideoBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        if (_animCollectBtn != null)
        {
            _animCollectBtn.Rewind();
            _animCollectBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        _isAdShowing = false;

        ulong gemCost = GameData._pInstance._pChestGemCost;
        if (_txtGemCost != null)
        {
            _txtGemCost.text = gemCost.ToString();
        }
        if (_gemButtonCanvas != null && _gemPurchaseButton != null)
        {
            _gemButtonCanvas.alpha = (gemCost <= ControllerCurrency._pGems ? 1.0f : 1.0f);
        }

        if (_gemButtonCanvas_Single != null && _gemPurchaseButton_Single != null)
        {
            _gemButtonCanvas_Single.alpha = (gemCost <= ControllerCurrency._pGems ? 1.0f : 1.0f);
        }

        if (_nommieChoiceTrans.activeSelf)
        {
            if (_adFreeObj != null && _adWatchObj != null)
            {
                // When the video-ad tutorial is due, the free variant replaces the watch variant,
                // and ShowFtue runs 1.8 s later. Until it runs, _isWaitingForFtue blocks all
                // input.
                if (FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.AD_PRESENT))
                {
                    _adFreeObj.SetActive(true);
                    _adWatchObj.SetActive(false);

                    _isWaitingForFtue = true;

                    Invoke("ShowFtue", 1.8f);
                }
                else
                {
                    _adFreeObj.SetActive(false);
                    _adWatchObj.SetActive(true);
                }
            }
        }
        else
        {
            if (_nommieSingleTrans.activeSelf)
            {
                if (_adFreeObj_Single != null && _adWatchObj_Single != null)
                {
                    if (FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.AD_PRESENT))
                    {
                        _adFreeObj_Single.SetActive(true);
                        _adWatchObj_Single.SetActive(false);

                        _isWaitingForFtue = true;

                        Invoke("ShowFtue", 1.8f);
                    }
                    else
                    {
                        _adFreeObj_Single.SetActive(false);
                        _adWatchObj_Single.SetActive(true);
                    }
                }
            }
        }

        // This flag is read before this show's ShowFtue has run, so it holds whatever earlier
        // calls left in it.
        if (_giveRewardWithoutWatchingAd == true)
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT + "_tutorial", TreasureChestController._currentReward.ToString());
        }
        else
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, TreasureChestController._currentReward.ToString());
        }

        // Levels and labels are filled in while the container is still transparent, so they are
        // already correct when it becomes visible.
        PopulateRewardValues();

        if (_containerCanvasGroup != null)
        {
            // Starting at zero makes Update fade the container in from fully transparent.
            _containerCanvasGroup.alpha = 0.0f;
        }

        if (_animScreenIn != null)
        {
            _animScreenIn.Play();
        }
    }

    //-/\---MonoBehaviour Functions---/\-
    //-\/---Public Functions---\/-
    public void OnVideoAdPressed()
    {
        // Ignores presses while a video is playing, while the tutorial is pending, and after a
        // reward or close has started the fade-out.
        if (_isWatchingAd == true)
        {
            return;
        }

        if (_isWaitingForFtue == true)
        {
            return;
        }

        if (_showScreen == false)
        {
            return;
        }

        if (_animVideoBtn != null)
        {
            _animVideoBtn.Play();
        }

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        // Only acts when the darken layer is showing, and in that case it also marks the tutorial
        // as complete.
        DisableFTUE(true);

        // Tutorial path: the large reward is granted at once without an ad, and it still goes
        // through the collect screen because RewardPlayer receives true.
        if (_giveRewardWithoutWatchingAd == true)
        {
            _largeReward = true;

            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT + "_tutorial", "watch_ad", TreasureChestController._currentReward.ToString());

            _giveRewardWithoutWatchingAd = false;

            FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.AD_PRESENT);

            RewardPlayer(true);
        }
        else
        {
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad", TreasureChestController._currentReward.ToString());

            if (AdFacade._pInstance != null)
            {
                // With no video ready, or with the no-ad procedure forced, the no-ad popup is
                // shown and the screen stays open. Setting _hasRVNotReady makes Update hide the
                // video button from the next frame on.
                if (AdFacade._pInstance._pRewardVideoReady == false || GameData._pInstance._forceNoAdFoundProcedure == true)
                {
                    _hasRVNotReady = true;

                    if (Screen_NoAdvert._pInstance != null)
                    {
                        if (Screen_NoAdvert._pInstance._pIsShowing == false)
                        {
                            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                        }

                        if (SoundFacade._pExists == true)
                        {
                            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                        }
                    }
                    return;
                }
            }

            // Locked before the ad starts; OnRewardVideoContinue unlocks them if the video ends
            // without a reward.
            if (_nonAdButtons != null)
            {
                for (int i = 0; i < _nonAdButtons.Length; i++)
                {
                    _nonAdButtons[i].interactable = false;
                }
            }

            _isWatchingAd = true;
            _isAdShowing = true;

            // The large reward waits for the video; one closed early unlocks the buttons again.
            ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
        }
    }

    /// <summary>
    /// Called when the reward video ends. A rewarded video grants the large level through
    /// RewardPlayer. Otherwise the other buttons are unlocked again and _isWatchingAd is cleared,
    /// so the player can press the video button again or pick another option.
    /// </summary>
    void OnRewardVideoContinue(bool rewarded)
    {
        _isAdShowing = false;

        if (rewarded == true)
        {
            _largeReward = true;

            RewardPlayer(true);
        }
        else
        {
            if (_nonAdButtons != null)
            {
                for (int i = 0; i < _nonAdButtons.Length; i++)
                {
                    _nonAdButtons[i].interactable = true;
                }
            }

            _isWatchingAd = false;
        }
    }

    /// <summary>
    /// Removes the tutorial overlay: hides the hand, stops the darken layer from ignoring whichever
    /// video button ShowFtue chose, ends the layer's flow and swaps the free object back to the
    /// watch object. The tutorial is marked complete only when complete is true, and nothing
    /// happens when the layer is not showing.
    /// </summary>
    void DisableFTUE(bool complete)
    {
        if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing == true)
        {
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE);

            if (GameData._pInstance._pAdPresentHasFreeReward)
            {
                ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);

            }
            else
            {
                ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton_Single.gameObject);
            }
            ScreenLayer_Darken._pInstance.EndFlow();

            if (complete == true)
            {
                FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.AD_PRESENT);
            }

            if (_adFreeObj != null && _adWatchObj != null)
            {
                _adFreeObj.SetActive(false);
                _adWatchObj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Gem purchase of the large reward. With too few gems it logs the shortfall, plays a fail
    /// sound and, if the premium shop feature is allowed, opens the shop snapped to element 1; the
    /// popup stays open in that case.
    /// </summary>
    public void OnGemsPressed()
    {
        if (_isWaitingForFtue == true)
        {
            return;
        }

        if (_showScreen == false)
        {
            return;
        }

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency", TreasureChestController._currentReward.ToString());

        if (GameData._pInstance == null)
        {
            return;
        }

        if (ControllerCurrency._pGems < GameData._pInstance._pChestGemCost)
        {
            AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.AD_PRESENT);
            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");

            if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            {
                if (Screen_PremiumShop._pInstance != null)
                {
                    if (Screen_PremiumShop._OnSnapToElementIndex != null)
                    {
                        Screen_PremiumShop._OnSnapToElementIndex(1);
                    }

                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
                }
            }
            return;
        }

        _largeReward = true;
        // The value returned by the button animation becomes the delay before Update starts the
        // fade-out.
        _fadeDelay = PlayButtonAnimation(_animGemsBtn);

        ControllerCurrency.GemsRemove(GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.AD_PRESENT);
        SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

        // watchedAdd is false, so the large level is granted directly with the HARD_CURRENCY
        // reason rather than through the collect screen.
        RewardPlayer(false, true);
    }

    /// <summary>
    /// Grants the small level, because _largeReward is still false from OnShowScreen. Presses are
    /// ignored while the darken layer is showing, which keeps the tutorial from being skipped this
    /// way.
    /// </summary>
    public void OnSmallRewardPressed()
    {
        if (_isWaitingForFtue == true)
        {
            return;
        }

        if (_showScreen == false)
        {
            return;
        }

        if (ScreenLayer_Darken._pInstance._pIsShowing == true)
        {
            return;
        }

        _fadeDelay = PlayButtonAnimation(_animCollectBtn);

        if (SoundFacade._pExists == true)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close", TreasureChestController._currentReward.ToString());

        RewardPlayer(false);
    }

    /// <summary>
    /// Run through Invoke by its name as a string, so renaming this method would silently stop the
    /// tutorial from appearing.
    /// </summary>
    void ShowFtue()
    {
        if (ScreenLayer_Darken._pInstance != null)
        {
            // The darken overlay stays clickable only on the video button of the active layout,
            // and the hand points at that button.
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);

            if (GameData._pInstance._pAdPresentHasFreeReward)
            {
                ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
                ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
            }
            else
            {
                ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton_Single.gameObject);
                ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton_Single.GetComponent<RectTransform>());
            }
        }

        // From now on a video press takes the tutorial path; clearing the wait flag re-enables
        // input.
        _giveRewardWithoutWatchingAd = true;
        _isWaitingForFtue = false;
    }
    //-/\---Public Functions---/\-
    //-\/---Private Functions---\/-

    void PopulateRewardValues()
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        _levelNomSmall = GameData._pInstance.GetMonsterRedAdGiftLevelSmall(ControllerLevel._pHighestMonsterIndexSeen);
        _levelNomLarge = GameData._pInstance.GetMonsterRedAdGiftLevelLarge(ControllerLevel._pHighestMonsterIndexSeen);

        if (_levelNomLarge < _levelNomSmall)
        {
            _levelNomLarge = _levelNomSmall + 1;
        }

        if (_levelNomSmall == _levelNomLarge && _levelNomSmall > 0)
        {
            _levelNomSmall = _levelNomSmall - 1;
        }

        if (_txtLevelSmall != null)
        {
            // Levels are stored from zero and displayed from one, so level 3 shows as "4".
            _txtLevelSmall.text = (_levelNomSmall + 1).ToString();
            _txtLevelSmall.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(_levelNomSmall);
            // The underlay colour is set after the material is assigned, so it applies to the
            // material this label now uses, and the mesh padding is refreshed afterwards.
            _txtLevelSmall.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, GameData._pInstance.GetMonsterColourBG(_levelNomSmall));
            _txtLevelSmall.UpdateMeshPadding();
        }
        if (_imgNomSmall != null)
        {
            _imgNomSmall.sprite = GameData._pInstance.GetMonsterIconSprite(_levelNomSmall);
        }
        if (_imgLevelBgSmall != null)
        {
            _imgLevelBgSmall.color = GameData._pInstance.GetMonsterColour(_levelNomSmall);
        }

        if (_txtLevelLarge != null)
        {
            _txtLevelLarge.text = (_levelNomLarge + 1).ToString();
            _txtLevelLarge.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(_levelNomLarge);
            _txtLevelLarge.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, GameData._pInstance.GetMonsterColourBG(_levelNomLarge));
            _txtLevelLarge.UpdateMeshPadding();
        }

        if (_txtLevelLarge_Single != null)
        {
            _txtLevelLarge_Single.text = (_levelNomLarge + 1).ToString();
            _txtLevelLarge_Single.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(_levelNomLarge);
            _txtLevelLarge_Single.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, GameData._pInstance.GetMonsterColourBG(_levelNomLarge));
            _txtLevelLarge_Single.UpdateMeshPadding();
        }

        if (_imgNomLarge != null)
        {
            _imgNomLarge.sprite = GameData._pInstance.GetMonsterIconSprite(_levelNomLarge);
        }

        if (_imgNomLarge_Single != null)
        {
            _imgNomLarge_Single.sprite = GameData._pInstance.GetMonsterIconSprite(_levelNomLarge);
        }

        if (_imgLevelBgLarge != null)
        {
            _imgLevelBgLarge.color = GameData._pInstance.GetMonsterColour(_levelNomLarge);
        }

        if (_imgLevelBgLarge_Single != null)
        {
            _imgLevelBgLarge_Single.color = GameData._pInstance.GetMonsterColour(_levelNomLarge);
        }
        
        if (_smallNameText != null)
        {
            _smallNameText.text = GameData._pInstance.GetMonsterDisplayNameNode(_levelNomSmall);
        }
        if (_largeNameText != null)
        {
            _largeNameText.text = GameData._pInstance.GetMonsterDisplayNameNode(_levelNomLarge);
        }
        if (_largeNameSingleText != null)
        {
            _largeNameSingleText.text = GameData._pInstance.GetMonsterDisplayNameNode(_levelNomLarge);
        }

        if (_smallGoldPerSecText != null)
        {
            // The gold-per-second value is formatted with the currency colour and followed by the
            // localised seconds suffix.
            string displayString = GameDefines.GlobalDefines.DoubleToFormattedString(GameData._pInstance.GetMonsterGoldPerSecond(_levelNomSmall), GameData._pInstance._pCurrencyColour);
            _smallGoldPerSecText.text = displayString + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
        }
        if (_largeGoldPerSecText != null)
        {
            string displayString = GameDefines.GlobalDefines.DoubleToFormattedString(GameData._pInstance.GetMonsterGoldPerSecond(_levelNomLarge), GameData._pInstance._pCurrencyColour);
            _largeGoldPerSecText.text = displayString + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
        }
        if (_largeGoldPerSecSingleText != null)
        {
            string displayString = GameDefines.GlobalDefines.DoubleToFormattedString(GameData._pInstance.GetMonsterGoldPerSecond(_levelNomLarge), GameData._pInstance._pCurrencyColour);
            _largeGoldPerSecSingleText.text = displayString + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
        }
    }

    /// <summary>
    /// Grants the reward at most once per show and clears _showScreen, which starts the fade-out in
    /// Update. A watched ad hands the large level to Screen_NommieCollect. Otherwise, or if that
    /// screen is missing, it grants through MergeManager with reason ADS, HARD_CURRENCY or FREE,
    /// checked in that order, and then fires _OnRewardGiven.
    /// </summary>
    private void RewardPlayer(bool watchedAdd, bool usedGems = false)
    {
        if (_awarded)
        {
            return;
        }

        _awarded = true;
        _showScreen = false;

        // The no-ad popup may still be open from an earlier failed video press, so it is closed
        // along with this screen.
        if (Screen_NoAdvert._pInstance != null)
        {
            if(Screen_NoAdvert._pInstance._pIsShowing)
            {
                Screen_NoAdvert._pInstance.EndFlow();
            }
        }

        if (watchedAdd == true && Screen_NommieCollect._pInstance != null)
        {
            Screen_NommieCollect._cameFromTimedGift = true;

            Screen_NommieCollect._pInstance.SetLevel(_levelNomLarge);
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NommieCollect._pInstance);
        }
        else
        {
            eEventReasonNomCreate analyticsReason = eEventReasonNomCreate.FREE;
            if (watchedAdd)
            {
                analyticsReason = eEventReasonNomCreate.ADS;
            }
            else if (usedGems)
            {
                analyticsReason = eEventReasonNomCreate.HARD_CURRENCY;
            }
            
            // _largeReward picks the level; for example, a gem purchase sets it to true and grants
            // _levelNomLarge.
            MergeManager._pInstance.TimedGiftRewardNom(_largeReward ? _levelNomLarge : _levelNomSmall, analyticsReason);

            if (_OnRewardGiven != null)
            {
                _OnRewardGiven();
            }
        }
    }

    /// <summary>
    /// Fades the tap hint at 3 alpha units per second, about 0.33 s end to end. The hint aims for
    /// visible only when tap-to-close is active and neither the darken layer nor a pending tutorial
    /// is in the way.
    /// </summary>
    void UpdateTap()
    {
        bool doTap = _tapToClose;
        if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
        {
            doTap = false;
        }

        if (_isWaitingForFtue)
        {
            doTap = false;
        }

        if (_tapText != null)
        {
            Color col = _tapText.color;
            col.a = Mathf.MoveTowards(col.a, (doTap ? 1.0f : 0.0f), Time.deltaTime * 3.0f);
            // The colour is assigned only when it changes, so a hint that is already settled does
            // not trigger a text update every frame.
            if (_tapText.color != col)
            {
                _tapText.color = col;
            }
        }
    }

    /// <summary>
    /// Closing without a reward is only possible once the fade-in has finished. The tutorial
    /// overlay is removed without marking the tutorial as complete.
    /// </summary>
    public void OnClosePressed()
    {
        if (_isWaitingForFtue == true)
        {
            return;
        }

        if (_tapToClose == true)
        {
            _showScreen = false;
            _tapToClose = false;

            if (SoundFacade._pExists == true)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

            DisableFTUE(false);
        }
    }

    /// <summary>
    /// Does nothing while the tutorial is pending. During the TIMED_GIFT tutorial stage the back
    /// press is swallowed. Otherwise, once fully faded in and not already handled, it takes the
    /// small reward as if Collect had been pressed.
    /// </summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (_isWaitingForFtue == true)
        {
            return;
        }

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.TIMED_GIFT)
        {
            isHandled = true;
        }
        else
        {
            if (_tapToClose && !isHandled)
            {
                OnSmallRewardPressed();
                isHandled = true;
            }
        }
    }
    //-/\---Private Functions---/\-
}
