/*
 * Runs the shop screen, which has a monster-purchase tab and an upgrades tab, and acts as the
 * owner that feeds its pooled vertical list, with one element per monster. The screen fades in at
 * 4 units per second. On exit through BtnExit or the back button, it waits for the exit button
 * animation, fades out, calls EndFlow and asks for an interstitial ad. Purchase events from
 * ShopSlot set per-visit flags used by the exit analytics, and a coin-purchase count rule sets
 * _wantExitAd. It also plays a short "no slots" banner, locks the lists to the top during the
 * tutorial, and raises static events on open, close and upgrade-tab press.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PrinoLix;

public class ScreenShop : ScreenBaseProject, ScrollingPooledListBase.IOwner
{
    #region Constants
    /// <summary>
    /// Placement name passed to the ad popup analytics; the location below is passed with the
    /// interstitial-watched event.
    /// </summary>
    public const string ANALYTICS_AD_PLACEMENT = "free_nommie_purchase";
    public const string ANALYTICS_AD_LOCATION = "shop";
    #endregion

    #region Serialize Fields

    public               CanvasGroup        _canvasGroupShop;

    public               VerticalScrollingPooledList _scrollingPooledList;
    public               VerticalScrollingPooledList _scrollingPooledListUpgrades;
    public               Animation          _upgradeIconAnim;
    public               Animation          _upgradeLockedBubbleAnim;
    public               Animation          _btnAnim;
    public               TextMeshProUGUI    _upgradeLockedText;
    public               Sprite             _upgradeTabLockedIcon;
    public               Sprite             _upgradeTabAvailableActiveIcon;
    public               Sprite             _upgradeTabAvailableIcon;
    public               GameObject         _shopPanel;
    public               GameObject         _upgradePanel;
    public               GameObject         _upgradeScrollingList;
    public               GameObject         _shopScrollingList;
    public               GameObject         _spellTabIcon;
    public               GameObject         _monsterTabIcon;
    public               Image              _upgradeTabIcon;

    public Transform    _transNoSlotsBg;
    public CanvasGroup  _canvasGroupNoSlots;

    [Header("Purchase Slot Sprites")]
    // Purchase symbol sprites
    public Sprite       _purchaseSlotCoinsSprite;           // Currency symbol displayed for coins purchase module variation
    public Sprite       _purchaseSlotGemsSprite;            // Currency symbol displayed for gems purchase module variation
    public Sprite       _purchaseSlotDustsSprite;          // Currency symbol displayed for gold dust purchase module variation
    public Sprite       _purchaseSlotVideoSprite;           // symbol displayed for video purchase module variation
    public Sprite       _purchaseSlotLockedSprite;

    [Header("Shop Header / Background Sprites")]
    public Sprite _spellTabIconActiveSprite;
    public Sprite _spellTabIconInactiveSprite;
    public Sprite _monsterTabIconActiveSprite;
    public Sprite _monsterTabIconInactiveSprite;


    #endregion

    #region Private Members
    private static ScreenShop _instance;

    private Camera          _uiCamera;

    private float           _screenAlpha;
    private bool            _exit;
    /// <summary>
    /// Seconds still to wait, after the exit button animation starts, before the fade-out begins.
    /// </summary>
    private float           _fadeDelay;
    /// <summary>
    /// Makes EndFlow and the interstitial request run only once per exit; it is reset on each show.
    /// </summary>
    private bool            _finished;

    /// <summary>
    /// The no-slots banner runs on _timeNoSlots from 0 to 2 seconds while this flag is set.
    /// </summary>
    private bool            _showNoSlots;
    private float           _timeNoSlots;

    private bool            _wantExitAd;

    /// <summary>
    /// Reset in OnShowScreen, set by the ShopSlot purchase events, and read by DoExitAnalytics to
    /// label how the visit ended.
    /// </summary>
    private bool _hasPurchasedWithCoinsThisVisit;
    private bool _hasPurchasedWithGemsThisVisit;
    private bool _hasPurchasedWithDustsThisVisit;
    private bool _hasPurchasedWithVideoThisVisit;

    public static System.Action _OnShopScreenOpened;
    public static System.Action _OnShopScreenClosed;
    public static System.Action _OnUpgradeTabPressed;
    #endregion

    #region Public Members
    public static ScreenShop _pInstance
    {
        get { return _instance; }
    }
    #endregion

    #region MonoBehaviour Functions

    protected virtual void Start()
    {

    }

    /// <summary>
    /// _canvasGroupShop must be assigned in the inspector, since its alpha is set here without a
    /// null check so the first frame is invisible.
    /// </summary>
    protected override void Awake()
    {
        _instance = this;
        base.Awake();

        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _exit = false;
        _finished = false;
        _screenAlpha = 0;
        _canvasGroupShop.alpha = _screenAlpha;

        // Exit-ad rule for coin purchases. With first-ad = 3 and per-ad = 2, purchase counts 3, 5,
        // 7 set the flag, while 4, 6 and anything below 3 do not.
        ShopSlot._OnNomShopPurchaseCoins += (level) => { int shopVisitCount = MergeManager._pInstance._pShopPurchaseWithCoinsCount;
                                                    if (shopVisitCount >= GameData._pInstance._storeGoldPurchasesForFirstExitAd)
                                                    {
                                                        shopVisitCount -= GameData._pInstance._storeGoldPurchasesForFirstExitAd;
                                                        if (shopVisitCount % GameData._pInstance._storeGoldPurchasesPerExitAd == 0)
                                                        {
                                                            _wantExitAd = true;
                                                        }
                                                    }
                                                };

        // These handlers are subscribed to static events; they only record which currencies were
        // used this visit.
        ShopSlot._OnNomShopPurchaseCoins += (level) => { _hasPurchasedWithCoinsThisVisit = true; };
        ShopSlot._OnNomShopPurchaseGems += (level) => { _hasPurchasedWithGemsThisVisit = true; };
        ShopSlot._OnNomShopPurchaseDusts += (level) => { _hasPurchasedWithDustsThisVisit = true; };
        ShopSlot._OnNomShopPurchaseVideo += (level) => { _hasPurchasedWithVideoThisVisit = true; };

    }

    /// <summary>
    /// unblocks/blocks scrollrect for ftue
    /// </summary>
    public void ClampOmListForFtue(bool clamp)
    {
        // Clamping is deferred to a coroutine that runs at the end of the frame, whereas
        // unclamping re-enables scrolling at once.
        if (clamp)
        {
            StartCoroutine(ScrollToTopAndDisable());
        }
        else
        {
            if (_scrollingPooledList != null && _scrollingPooledList._pScrollRect != null)
            {
                _scrollingPooledList._pScrollRect.enabled = true;
            }
        }
    }

    public void ClampUpgradeListForFtue(bool clamp)
    {
        if (clamp)
        {
            StartCoroutine(ScrollToTopAndDisableUpgrades());
        }
        else
        {
            if (_scrollingPooledListUpgrades != null && _scrollingPooledListUpgrades._pScrollRect != null)
            {
                _scrollingPooledListUpgrades._pScrollRect.enabled = true;
            }
        }
    }

    private bool _shopTabActive = true;

    protected override void OnShowScreen()
    {
        // The video-purchase ad popup counts as shown only when that store option is enabled.
        if (GameData._pInstance._storeVideoPurchase)
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT);
        }

        _hasPurchasedWithCoinsThisVisit = false;
        _hasPurchasedWithDustsThisVisit = false;
        _hasPurchasedWithGemsThisVisit = false;
        _hasPurchasedWithVideoThisVisit = false;

        // Every visit opens on the shop tab; the select sound plays only if the shop panel was not
        // already active.
        SwitchTab_OnClick(true);

        base.OnShowScreen();
        _screenAlpha = 0;
        _exit = false;
        _finished = false;

        _showNoSlots = false;
        _timeNoSlots = 0;

        _wantExitAd = false;

        // Update the UI depending on whether the upgrades are available
        if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_UPGRADE_TAB))
        {
            _upgradeTabIcon.sprite = _upgradeTabAvailableIcon;
            _upgradeLockedBubbleAnim.gameObject.SetActive(false);
        }
        else
        {
            _upgradeTabIcon.sprite = _upgradeTabLockedIcon;
            // Rewind, Play, Sample, Stop poses the bubble and icon at the first frame of their
            // clips without letting them play on.
            _upgradeLockedBubbleAnim.Rewind();
            _upgradeLockedBubbleAnim.Play();
            _upgradeLockedBubbleAnim.Sample();
            _upgradeLockedBubbleAnim.Stop();

            _upgradeIconAnim.Rewind();
            _upgradeIconAnim.Play();
            _upgradeIconAnim.Sample();
            _upgradeIconAnim.Stop();
            _upgradeLockedBubbleAnim.gameObject.SetActive(true);
        }

        // move the list so that it begins at the highest discovered monster
        if (_scrollingPooledList != null && GameData._pInstance != null)
        {
            // Expects a ScrollRect in the list's children. Example: highest monster seen 10 with
            // offset 2 over 40 monsters gives normPos 0.3, so the position is 0.7, because 1 is
            // the top of the list.
            ScrollRect scrollRect = _scrollingPooledList.GetComponentInChildren<ScrollRect>();

            // offset from the highest level monster we've seen
            int targetMonsterIndex = ControllerLevel._pHighestMonsterIndexSeen + GameData._pInstance._storeLevelFromHighestDiscoveredForGold;

            int totalSlots = GameData._pInstance._monsterData._pMonsters.Length;

            // convert this to a normalized scroll rect position
            float normPos = (float)targetMonsterIndex / (float)totalSlots;
            scrollRect.verticalNormalizedPosition = 1.0f - normPos;
        }
    }

    /// <summary>
    /// The opened event fires only after the show transition completes, not when OnShowScreen runs.
    /// </summary>
    protected override void OnScreenShowComplete()
    {
        base.OnScreenShowComplete();

        if (_OnShopScreenOpened != null)
        {
            _OnShopScreenOpened();
        }
    }

    protected override void OnExitScreen()
    {
        base.OnExitScreen();

        if (_OnShopScreenClosed != null)
        {
            _OnShopScreenClosed();
        }
    }


    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled)
            return;

        // The press is marked handled before the tutorial check, so during the shop or upgrade
        // tutorial it is swallowed rather than passed on.
        isHandled = true;

        // Disable the device back button if we're doing the shop/upgrades ftue
        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.SHOP
            || ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.UPGRADES
        )
        {
            return;
        }

        BtnExit();
    }

    protected override void Update()
    {
        base.Update();

        // Exit sequence: count down _fadeDelay, then fade at 4 units per second. When alpha drops
        // below zero it clamps to 0 and finishes once. Example: a 0.5 s button animation plus a
        // 0.25 s fade.
        if (_exit)
        {
            _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
            if (_fadeDelay == 0)
            {
                _screenAlpha -= Time.deltaTime * 4;
                if (_screenAlpha < 0)
                {
                    _screenAlpha = 0;
                    if (!_finished)
                    {
                        EndFlow();
                        _finished = true;
                        // With no ad facade present, no interstitial is requested.
                        ProjectAdFacade._pInstance?.ShowInterstitial(() => {
                            AnalyticsManager.OnInterstitialWatched("shop_exit", ANALYTICS_AD_LOCATION);
                        }, null);
                    }
                }
            }
        }
        else
        {
            _screenAlpha = MathProject.Clamp01(_screenAlpha + (Time.deltaTime * 4));
        }

        // Show output
        if (_canvasGroupShop != null && _canvasGroupShop.alpha != _screenAlpha)
        {
            // Writes only when the value changed, to avoid touching the canvas group every frame.
            _canvasGroupShop.alpha = _screenAlpha;
        }

        if (_transNoSlotsBg != null)
        {
            _transNoSlotsBg.gameObject.SetActive(_showNoSlots);
        }

        // Banner timing: height scales ×12 per second, so it is fully open at 1/12 s. Alpha stays
        // 1 until 1.75 s, then falls as (2 − t) × 4; for example it is 0.5 at 1.875 s and 0 at 2
        // s, when the banner hides.
        if (_showNoSlots)
        {
            _timeNoSlots += Time.deltaTime;
            if (_timeNoSlots >= 2.0f)
            {
                _timeNoSlots = 2.0f;
                _showNoSlots = false;
            }

            if (_transNoSlotsBg != null)
            {
                float scale = MathProject.Clamp01(_timeNoSlots * 12.0f);
                _transNoSlotsBg.localScale = new Vector3(1.0f, scale, 1.0f);
            }

            if (_canvasGroupNoSlots != null)
            {
                float alpha = 1.0f;
                if (_timeNoSlots > 1.75f)
                {
                    alpha = MathProject.Clamp01((2.0f - _timeNoSlots) * 4.0f);
                }

                _canvasGroupNoSlots.alpha = alpha;
            }
        }
    }
    #endregion

    #region Button Callbacks
    /// <summary>
    /// Ignored while closing is not permitted or an exit is already under way. Analytics are logged
    /// before the fade, and PlayButtonAnimation's return value is used as the seconds to wait.
    /// </summary>
    public void BtnExit()
    {
        if(!GameFeaturePermissions.CheckPermission(eFeature.SHOP_CLOSE))
            return;

        if (_exit)
            return;

        DoExitAnalytics();

        _fadeDelay = PlayButtonAnimation(_btnAnim);
        _exit = true;

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiBack");
        }
    }

    /// <summary>
    /// A repeat call while the banner is showing winds the timer back to 1/12 s, the fully-open
    /// point. This keeps the banner visible for about another 1.92 s without growing it again. If
    /// the banner is still growing, the timer is left alone.
    /// </summary>
    public void ShowNoSlots()
    {
        if (_showNoSlots)
        {
            if (_timeNoSlots > 1.0f / 12.0f)
            {
                _timeNoSlots = 1.0f / 12.0f;
            }
        }
        else
        {
            _showNoSlots = true;
            _timeNoSlots = 0;
        }
    }

    /// <summary>
    /// Manage the switching of the Shop content tabs
    /// </summary>
    public void SwitchTab_OnClick(bool showShop)
    {
        if (showShop)
        {
            if(GameFeaturePermissions.CheckPermission(eFeature.SHOP_NOM_TAB))
            { 
                // Plays the select sound only when the tab actually changes.
                if(!_shopPanel.activeSelf)
                {
                    if (SoundFacade._pExists)
                    {
                        SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                    }
                }

                _shopPanel.SetActive(true);
                _upgradePanel.SetActive(false);
                _upgradeScrollingList.SetActive(false);
                _shopScrollingList.SetActive(true);

                if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_UPGRADE_TAB))
                {
                    _upgradeTabIcon.sprite = _upgradeTabAvailableIcon;
                }
            }
        }
        else
        {
            if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_UPGRADE_TAB))
            {
                // Fire the UpgradeTabPressed event before the panels are switched over
                if (_OnUpgradeTabPressed != null)
                {
                    _OnUpgradeTabPressed();
                }

                if (_shopPanel.activeSelf)
                {
                    if (SoundFacade._pExists)
                    {
                        SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                    }
                }
                
                _shopPanel.SetActive(false);
                _upgradePanel.SetActive(true);
                _upgradeScrollingList.SetActive(true);
                _shopScrollingList.SetActive(false);
                _upgradeTabIcon.sprite = _upgradeTabAvailableActiveIcon;
            }
            else
            {
                _upgradeIconAnim.Stop();
                _upgradeIconAnim.Play();

                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiDecline");
                }
            }
        }
    }

    public void LockedBubbleClose_OnClick()
    {
        // Snaps the bubble animation to its first frame.
        _upgradeLockedBubbleAnim.Rewind();
        _upgradeLockedBubbleAnim.Play();
        _upgradeLockedBubbleAnim.Sample();
        _upgradeLockedBubbleAnim.Stop();
    }
    #endregion

    #region Private Functions

    private void CheckShopVisitCount()
    {
        // A value of zero or less turns this rule off. With 3, visit counts 3, 6, 9 set the flag.
        int visitsPerExitAd = GameData._pInstance._storeVisitsPerExitAd;
        if (visitsPerExitAd <= 0)
        {
            return;
        }

        if ((MergeManager._pInstance._pShopVisitCount % visitsPerExitAd) == 0)
        {
            _wantExitAd = true;
        }
    }

    private void DoExitAnalytics()
    {
        // Labels in priority order: video, then gems, then coins, otherwise "close". Dust
        // purchases do not change the label.
        string howClosed = "close";
        if (_hasPurchasedWithVideoThisVisit)
        {
            howClosed = "watch_ad";
        }
        else if (_hasPurchasedWithGemsThisVisit)
        {
            howClosed = "hard_currency";
        }
        else if (_hasPurchasedWithCoinsThisVisit)
        {
            howClosed = "soft_currency";
        }

        // Logged only when the video-purchase option is enabled, matching the shown event in
        // OnShowScreen.
        if (GameData._pInstance._storeVideoPurchase)
        {
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, howClosed);
        }
    }

    /// <summary>
    /// After the end of the frame it stops any inertia, snaps to the top (1 is the top) and
    /// disables the ScrollRect so the player cannot scroll.
    /// </summary>
    IEnumerator ScrollToTopAndDisable()
    {
        yield return new WaitForEndOfFrame();

        if (_scrollingPooledList != null && _scrollingPooledList._pScrollRect != null)
        {
            _scrollingPooledList._pScrollRect.StopMovement();
            _scrollingPooledList._pScrollRect.verticalNormalizedPosition = 1.0f;
            _scrollingPooledList._pScrollRect.enabled = false;
        }
    }

    IEnumerator ScrollToTopAndDisableUpgrades()
    {
        yield return new WaitForEndOfFrame();

        if (_scrollingPooledListUpgrades != null && _scrollingPooledListUpgrades._pScrollRect != null)
        {
            _scrollingPooledListUpgrades._pScrollRect.StopMovement();
            _scrollingPooledListUpgrades._pScrollRect.verticalNormalizedPosition = 1.0f;
            _scrollingPooledListUpgrades._pScrollRect.enabled = false;
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// One list element per monster, or zero before GameData exists.
    /// </summary>
    int ScrollingPooledListBase.IOwner._pElementCount
    {
        get { return (GameData._pInstance != null) ? GameData._pInstance._monsterData._pMonsters.Length : 0; }
    }

    void ScrollingPooledListBase.IOwner.InitialiseElementUI(GameObject elementUI, int elementIdx)
    {
        if (elementUI != null)
        {
            ShopSlot shopSlot = elementUI.GetComponent<ShopSlot>();
            if (shopSlot != null)
            {
                // The index must be set before Initialise, which builds the slot for that monster.
                shopSlot._pIndex = elementIdx;
                shopSlot.Initialise();
            }
        }
    }

    void ScrollingPooledListBase.IOwner.UninitialiseElementUI(GameObject elementUI, int elementIdx)
    {
        if (elementUI != null)
        {
            ShopSlot shopSlot = elementUI.GetComponent<ShopSlot>();
            if (shopSlot != null)
            {
                shopSlot.UnInitialise();
            }
        }
    }
    #endregion
}
