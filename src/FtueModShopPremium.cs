/*
 * Runs a one-time premium shop tutorial. It forces the welcome bundle to show, then highlights the
 * premium basket button, the free gem bundle inside the premium shop and that shop's close button.
 * It uses the same pattern as the regular shop tutorial: SwitchToState runs exit actions, then
 * entry actions, then saves the state index, and event handlers are attached only while their
 * state is active. While it runs, achievements, nature's gift and the nursery are disabled if they
 * were enabled, and OnFinishMod restores only those. Resuming from saved progress either restarts
 * at BOOT_CHECK or jumps straight to DONE.
 */
using UnityEngine;

public class FtueModShopPremium : FtueModBase
{
    //+-----------------------------------------------------------------------
    //| Nested
    //+-----------------------------------------------------------------------
    private enum eState
    {
        /// <summary>
        /// The order is persisted as ints and compared in LoadProgress, so reordering these values
        /// changes how saved progress resumes.
        /// </summary>
        SHOW_WELCOME_BUNDLE = 0,
        BOOT_CHECK,
        SHOW_SHOP_BUTTON,
        HIGHLIGHT_PURCHSE_BUTTON,
        HIGHLIGHT_CLOSE,
        DONE
    }


    //+-----------------------------------------------------------------------
    //| Constants
    //+-----------------------------------------------------------------------
    private const string DEBUG_LOG_PREFIX = "FtueModShopPremium - ";
    /// <summary>
    /// Prefs key for the saved state index; changing it discards existing progress.
    /// </summary>
    private const string PREFS_KEY_MOD_STATE = "FMSHP2";
    private const float TIME_AFTER_NOM_LEVEL_TO_ALLOW_START = 5f;
    private const float TIME_TO_WAIT_FOR_WELCOME_BUNDLE = 5f;


    //+-----------------------------------------------------------------------
    //| Properties
    //+-----------------------------------------------------------------------
    public override bool _pModFinished { get { return (_stateCurrent == eState.DONE); } }
    /// <summary>
    /// Same gates as the regular shop tutorial, but without the free-merge-slot check.
    /// </summary>
    public override bool _pShouldStart
    {
        get
        {
            if (_stateCurrent == eState.DONE)
                return (false);
            if (MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds)
                return (false);
            if (ControllerBoss._pIsBossActive)
                return (false);
            if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.SWAMP)
                return (false);
            if (!ScreenHelper._pHudOnTop)
                return (false);

            return (_timeSinceNomLevel >= TIME_AFTER_NOM_LEVEL_TO_ALLOW_START);
        }
    }


    //+-----------------------------------------------------------------------
    //| Members
    //+-----------------------------------------------------------------------
    private float _stateTimer;
    private eState _stateCurrent;
    private eState _stateToStart;
    private bool _continueWhenPoss;
    /// <summary>
    /// When false, BOOT_CHECK goes straight to DONE instead of showing the shop steps.
    /// </summary>
    private bool _showFullFtueMod = true;
    /// <summary>
    /// These three flags record which features were on at start, so OnFinishMod re-enables only the
    /// ones this mod turned off.
    /// </summary>
    private bool _wasAllowedAchis;
    private bool _wasAllowedNaturesGift;
    private bool _wasAllowedNursery;
    private float _timeSinceNomLevel;

    //+-----------------------------------------------------------------------
    //| Mod
    //+-----------------------------------------------------------------------
    public override void OnStartMod()
    {
        base.OnStartMod();

        Debug.Log(DEBUG_LOG_PREFIX + "STARTING Module");

        // The premium shop is made available as soon as the tutorial starts.
        GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);

        _wasAllowedAchis = GameFeaturePermissions.CheckPermission(eFeature.ACHIS);
        if (_wasAllowedAchis)
            GameFeaturePermissions.SetPermission(eFeature.ACHIS, false);

        _wasAllowedNaturesGift = GameFeaturePermissions.CheckPermission(eFeature.NATURE_GIFT_OPEN);
        if (_wasAllowedNaturesGift)
            GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN, false);
        _wasAllowedNursery = GameFeaturePermissions.CheckPermission(eFeature.NURSERY);
        if (_wasAllowedNursery)
            GameFeaturePermissions.SetPermission(eFeature.NURSERY, false);

        SwitchToState(_stateToStart);
    }
    public override void OnFinishMod()
    {
        base.OnFinishMod();

        // The bundle offer is turned back on here because leaving BOOT_CHECK turns it off.
        GameFeaturePermissions.SetPermission(eFeature.SHOW_BUNDLE_OFFER, true);

        if (_wasAllowedAchis)
            GameFeaturePermissions.SetPermission(eFeature.ACHIS, true);
        if (_wasAllowedNaturesGift)
            GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN, true);
        if (_wasAllowedNursery)
            GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);
        GameFeaturePermissions.SavePermissions();

        Debug.Log(DEBUG_LOG_PREFIX + "FINISHING Module");
    }
    public override void ForceComplete()
    {
        // Runs the current state's exit step, which removes highlights and detaches handlers,
        // before DONE is saved.
        SwitchToState(eState.DONE);
    }
    /// <summary>
    /// Besides the location, HUD and unlock gates, timing stops once gems have been claimed. A
    /// player who has already claimed them never reaches the start threshold this way.
    /// </summary>
    public override void UpdateShouldStart()
    {
        if (_pModFinished)
            return;
        if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.SWAMP)
            return;
        if (!ScreenHelper._pHudOnTop)
            return;

        if (GameData._pInstance == null)
            return;

        if (GameData._pInstance._pUsePlayerLevelFeature)
        {
            // In player-level mode, a feature unlock level of 0 or less keeps the timer from
            // running at all.
            if (ControllerPlayerLevel._pInstance.GetLevelForFeatureUnlock(PlayerLevel.eReward.FEATURE_PREMIUM_STORE) <= 0)
                return;
            if (!ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_PremiumStore)
                return;
        }
        else
        {
            // For example, with _nomLevelToShowPremiumBasket = 6, timing begins once
            // _pHighestMonsterIndexSeen reaches 5.
            if (ControllerLevel._pHighestMonsterIndexSeen < GameData._pInstance._nomLevelToShowPremiumBasket - 1)
                return;
        }

        if (MirevexMonoSingleton<ControllerGemBundle>._pInstance != null &&
            MirevexMonoSingleton<ControllerGemBundle>._pInstance._pHasClaimedGems)
            return;

        _timeSinceNomLevel += Time.deltaTime;
    }


    //+-----------------------------------------------------------------------
    //| Pref Persistence
    //+-----------------------------------------------------------------------
    public override void SaveProgress(bool savePrefs = false)
    {
        Debug.Log(DEBUG_LOG_PREFIX + "Saving Progress");

        PlayerPrefsFacade prefs = MirevexScriptableSingleton<PlayerPrefsFacade>._pInstance;
        prefs.SetInt(PREFS_KEY_MOD_STATE, (int)_stateCurrent);

        if (savePrefs)
            prefs.Save();
    }
    protected override void LoadProgress()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "Loading Progress");

        PlayerPrefsFacade prefs = MirevexScriptableSingleton<PlayerPrefsFacade>._pInstance;
        if (prefs.HasKey(PREFS_KEY_MOD_STATE))
        {
            _stateToStart = (eState)(prefs.GetInt(PREFS_KEY_MOD_STATE, 0));

            // Saved states 0–3 resume at BOOT_CHECK, so the welcome bundle is never forced again
            // once any progress has been saved. States 4–5 become DONE: quitting while the close
            // button is highlighted counts as finished, because the purchase was already made.
            if (_stateToStart < eState.HIGHLIGHT_CLOSE)
                _stateToStart = eState.BOOT_CHECK;
            else
                _stateToStart = eState.DONE;

            // Only DONE is copied into _stateCurrent, so _pModFinished reports finished without
            // the mod starting.
            if (_stateToStart == eState.DONE)
                _stateCurrent = _stateToStart;

            Debug.Log(DEBUG_LOG_PREFIX + "Progress Found: " + _stateToStart.ToString());
        }
        else
        {
            // A fresh player begins by forcing the welcome bundle.
            _stateToStart = eState.SHOW_WELCOME_BUNDLE;
            Debug.Log(DEBUG_LOG_PREFIX + "No Progress Found");
        }
    }
    protected override void DeleteProgress()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "Deleting Progress");

        PlayerPrefsFacade prefs = MirevexScriptableSingleton<PlayerPrefsFacade>._pInstance;
        prefs.DeleteKey(PREFS_KEY_MOD_STATE);
    }


    //+-----------------------------------------------------------------------
    //| Update
    //+-----------------------------------------------------------------------
    public override void Update()
    {
        if (!_active) return;

        if (_continueWhenPoss)
            UpdateContinueWhenPoss();

        base.Update();
        _stateTimer += Time.deltaTime;

        switch (_stateCurrent)
        {
            // Waits until the HUD is on top and the bundles controller exists, shows the welcome
            // bundle once, then moves on. BOOT_CHECK proceeds only when the HUD is on top again.
            case eState.SHOW_WELCOME_BUNDLE:
                if (ScreenHelper._pHudOnTop && ControllerBundles._pInstance != null)
                {
                    ControllerBundles._pInstance.ForceShowWelcomeBundle();
                    SwitchToState(eState.BOOT_CHECK);
                }
                break;
        }
    }


    //+-----------------------------------------------------------------------
    //| State
    //+-----------------------------------------------------------------------
    private void SwitchToState(eState nextState)
    {
        //-- Exit State
        //--
        switch (_stateCurrent)
        {
            // Bundle offers are allowed during SHOW_WELCOME_BUNDLE and BOOT_CHECK, then turned off
            // for the highlighted steps until OnFinishMod.
            case eState.BOOT_CHECK:
                GameFeaturePermissions.SetPermission(eFeature.SHOW_BUNDLE_OFFER, false);
                break;

            case eState.SHOW_SHOP_BUTTON:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2.ClickHide();
                ScreenLayerFtue2.MessageHide();
                // The handler listens for the premium shop being shown, so opening it by any route
                // advances the state.
                Screen_PremiumShop._OnScreenShow -= OnShopPressed;
                break;

            case eState.HIGHLIGHT_PURCHSE_BUTTON:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2.ClickHide();
                FreeGemSlot._OnFreeBundlePurchase -= OnPurchaseMade;
                break;

            case eState.HIGHLIGHT_CLOSE:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2.ClickHide();
                Screen_PremiumShop._OnScreenClose -= OnShopClosed;
                // Releases the scroll clamp that OnShopPressed applied when the shop opened.
                Screen_PremiumShop._pInstance.ClampScrollForFtue(false);
                break;
        }

        //-- Change
        //--
        _stateCurrent = nextState;
        _stateTimer = 0f;
        Debug.Log(DEBUG_LOG_PREFIX + "Changed To State: " + _stateCurrent.ToString());

        //-- Enter State
        //--
        switch (_stateCurrent)
        {
            case eState.SHOW_WELCOME_BUNDLE:
                GameFeaturePermissions.SetPermission(eFeature.SHOW_BUNDLE_OFFER, true);
                break;

            case eState.BOOT_CHECK:
                _continueWhenPoss = true;
                break;

            case eState.SHOW_SHOP_BUTTON:
                // If a hook is missing, that step shows no highlight, but its event subscription
                // still lets the player advance.
                RectTransform tfSwampBtn = LookUpHook(ControllerFtue.eScreenHook.PREMIUM_BASKET);
                if (tfSwampBtn != null)
                {
                    ScreenLayerFtue2.TargetFollowRectTransform(tfSwampBtn);
                    ScreenLayerFtue2.ClickFollowRectTransform(tfSwampBtn, 0f);
                }

                ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.PREMIUM_SHOP);

                Screen_PremiumShop._OnScreenShow += OnShopPressed;
                break;

            case eState.HIGHLIGHT_PURCHSE_BUTTON:
                RectTransform tfGemsButton = LookUpHook(ControllerFtue.eScreenHook.FREE_BUNDLE);
                if (tfGemsButton != null)
                {
                    ScreenLayerFtue2.TargetFollowRectTransform(tfGemsButton);
                    ScreenLayerFtue2.ClickFollowRectTransform(tfGemsButton, 0f);
                }

                // Only a free bundle purchase advances the state; other purchases do not.
                FreeGemSlot._OnFreeBundlePurchase += OnPurchaseMade;
                break;

            case eState.HIGHLIGHT_CLOSE:
                RectTransform tfShopClose = LookUpHook(ControllerFtue.eScreenHook.PREMIUM_CLOSE);
                if (tfShopClose != null)
                {
                    ScreenLayerFtue2.TargetFollowRectTransform(tfShopClose);
                    ScreenLayerFtue2.ClickFollowRectTransform(tfShopClose, 0f);
                }

                Screen_PremiumShop._OnScreenClose += OnShopClosed;
                break;
        }
        // Every transition is saved and flushed, which is the state LoadProgress reads back.
        SaveProgress(true);
    }

    private void UpdateContinueWhenPoss()
    {
        if (ScreenHelper._pHudOnTop)
        {
            _continueWhenPoss = false;
            switch (_stateCurrent)
            {
                case eState.BOOT_CHECK:
                    // The flag is cleared above, so this decision runs once per entry into
                    // BOOT_CHECK.
                    SwitchToState(_showFullFtueMod ? eState.SHOW_SHOP_BUTTON : eState.DONE);
                    break;
            }
        }
    }

    //+-----------------------------------------------------------------------
    //| UI Callbacks
    //+-----------------------------------------------------------------------
    private void OnShopPressed()
    {
        // The clamp is applied before the purchase highlight is entered and stays until
        // HIGHLIGHT_CLOSE is exited.
        Screen_PremiumShop._pInstance.ClampScrollForFtue(true);
        SwitchToState(eState.HIGHLIGHT_PURCHSE_BUTTON);
    }
    private void OnPurchaseMade()
    {
        SwitchToState(eState.HIGHLIGHT_CLOSE);
    }
    private void OnShopClosed()
    {
        // Closing the premium shop ends the tutorial directly; this tutorial has no final note
        // step.
        SwitchToState(eState.DONE);
    }
}
