/*
 * Runs a one-time tutorial that leads the player to open the shop, buy one item from the nom tab,
 * close the shop and, if enabled, read a spending note. Progress is a linear state machine.
 * SwitchToState runs the exit actions of the old state, then the entry actions of the new one, and
 * saves the state index to player prefs on every change. Transitions come from three sources: UI
 * events that are subscribed on entering a state and unsubscribed on leaving it, per-frame polling
 * in Update, and the two boot-check states, which wait until the HUD is on top. OnStartMod resumes
 * from _stateToStart, the state chosen by LoadProgress.
 */
using UnityEngine;

public class FtueModShop : FtueModBase
{
    //+-----------------------------------------------------------------------
    //| Nested
    //+-----------------------------------------------------------------------
    private enum eState
    {
        /// <summary>
        /// The numeric order matters because the state is saved as an int and LoadProgress maps it
        /// back with &lt;= and &lt; comparisons, so inserting or reordering values changes how
        /// saved progress resumes.
        /// </summary>
        BOOT_CHECK = 0,
        SHOW_SHOP_BUTTON,
        ENSURE_NOM_TAB_SHOWN,
        HIGHLIGHT_PURCHSE_BUTTON,
        HIGHLIGHT_CLOSE,
        BOOT_CHECK_2,
        FINAL_NOTE,
        DONE
    }


    //+-----------------------------------------------------------------------
    //| Constants
    //+-----------------------------------------------------------------------
    private const string DEBUG_LOG_PREFIX = "FtueModShop - ";
    /// <summary>
    /// Prefs key for the saved state index; changing it makes existing saved progress unreadable,
    /// so the tutorial starts over.
    /// </summary>
    private const string PREFS_KEY_MOD_STATE = "FMSH2";
    /// <summary>
    /// Seconds that UpdateShouldStart must accumulate, counting only frames where all its gates
    /// pass, before _pShouldStart can return true.
    /// </summary>
    private const float TIME_AFTER_NOM_LEVEL_TO_ALLOW_START = 5f;


    //+-----------------------------------------------------------------------
    //| Properties
    //+-----------------------------------------------------------------------
    public override bool _pModFinished { get { return (_stateCurrent == eState.DONE); } }
    /// <summary>
    /// Every gate must pass. For example, with the player in the swamp, the HUD on top, no boss and
    /// a free merge slot, but only 3 seconds accumulated, the result is still false.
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
            if (MergeManager._pInstance != null && !MergeManager._pInstance.IsThereFreeMergeSlot())
                return (false);
            return (_timeSinceNomLevel >= TIME_AFTER_NOM_LEVEL_TO_ALLOW_START);
        }
    }


    //+-----------------------------------------------------------------------
    //| Members
    //+-----------------------------------------------------------------------
    private float _stateTimer;
    /// <summary>
    /// Stays at its default BOOT_CHECK until SwitchToState runs, unless LoadProgress finds DONE;
    /// _pModFinished reads it.
    /// </summary>
    private eState _stateCurrent;
    /// <summary>
    /// Resume point chosen by LoadProgress and used once by OnStartMod.
    /// </summary>
    private eState _stateToStart;
    /// <summary>
    /// Set on entering a boot-check state; while it is true, Update calls UpdateContinueWhenPoss
    /// each frame until that method clears it.
    /// </summary>
    private bool _continueWhenPoss;
    /// <summary>
    /// Only ever increases, in UpdateShouldStart, and is compared against
    /// TIME_AFTER_NOM_LEVEL_TO_ALLOW_START.
    /// </summary>
    private float _timeSinceNomLevel;


    //+-----------------------------------------------------------------------
    //| Mod
    //+-----------------------------------------------------------------------
    public override void OnStartMod()
    {
        base.OnStartMod();

        Debug.Log(DEBUG_LOG_PREFIX + "STARTING Module");

        // Free gifts and quick purchase stay off for the whole tutorial and are only re-enabled in
        // OnFinishMod.
        GameFeaturePermissions.SetPermission(eFeature.FREE_GIFTS, false);
        GameFeaturePermissions.SetPermission(eFeature.QUICK_PURCHASE, false);

        // Entering the resumed state also saves it, through SwitchToState.
        SwitchToState(_stateToStart);
    }
    public override void OnFinishMod()
    {
        base.OnFinishMod();

        Debug.Log(DEBUG_LOG_PREFIX + "FINISHING Module");
        Debug.Log("PXWD FtueModShop OnFinishMod : SHOP_OPEN");
        
        // Every shop permission that the states grant one by one is granted here as well, so a
        // ForceComplete that skips states still leaves the shop fully usable. SavePermissions then
        // persists them.
        GameFeaturePermissions.SetPermission(eFeature.SHOP_OPEN, true);
        GameFeaturePermissions.SetPermission(eFeature.SHOP_PURCHASE, true);
        GameFeaturePermissions.SetPermission(eFeature.SHOP_NOM_TAB, true);
        GameFeaturePermissions.SetPermission(eFeature.SHOP_CLOSE, true);

        GameFeaturePermissions.SetPermission(eFeature.FREE_GIFTS, true);
        GameFeaturePermissions.SetPermission(eFeature.QUICK_PURCHASE, true);
        GameFeaturePermissions.SavePermissions();
    }
    public override void ForceComplete()
    {
        // Going through SwitchToState runs the current state's exit step, which detaches its event
        // handler and hides its highlights, before DONE is saved.
        SwitchToState(eState.DONE);
    }

    /// <summary>
    /// Counts time toward the start threshold only while in the swamp with the HUD on top and the
    /// shop unlocked. The unlock test depends on whether the player-level feature is in use.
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
            Debug.Log("PXWD _pIsFeatureUnlocked_Shop " + ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_Shop.ToString());
            if (!ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_Shop) return;
        }
        else
        {
            Debug.Log("PXWD _pHighestMonsterIndexSeen " + ControllerLevel._pHighestMonsterIndexSeen + " / " + (GameData._pInstance._nomLevelToUnlockShop - 1));
            // For example, with _nomLevelToUnlockShop = 4, timing begins once
            // _pHighestMonsterIndexSeen reaches 3.
            if (ControllerLevel._pHighestMonsterIndexSeen < (GameData._pInstance._nomLevelToUnlockShop - 1)) return;
        }
        _timeSinceNomLevel += Time.deltaTime;
    }

    //+-----------------------------------------------------------------------
    //| Pref Persistence
    //+-----------------------------------------------------------------------
    public override void SaveProgress(bool savePrefs = false)
    {
        Debug.Log(DEBUG_LOG_PREFIX + "Saving Progress");

        PlayerPrefsFacade prefs = MirevexScriptableSingleton<PlayerPrefsFacade>._pInstance;
        // Only the state index is stored. savePrefs also flushes it to disk.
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

            // Saved states 0–3 (up to the purchase highlight) restart from BOOT_CHECK. States 4–6
            // (HIGHLIGHT_CLOSE, BOOT_CHECK_2, FINAL_NOTE) resume at BOOT_CHECK_2, because the
            // purchase has already happened. For example, quitting while the close button is
            // highlighted resumes at BOOT_CHECK_2.
            if (_stateToStart <= eState.HIGHLIGHT_PURCHSE_BUTTON)
                _stateToStart = eState.BOOT_CHECK;
            else if (_stateToStart < eState.BOOT_CHECK_2 || _stateToStart == eState.FINAL_NOTE)
                _stateToStart = eState.BOOT_CHECK_2;

            // Only DONE is copied into _stateCurrent, so _pModFinished reports finished without
            // the mod starting. For other states _stateCurrent stays BOOT_CHECK, which has no exit
            // step when OnStartMod switches.
            if (_stateToStart == eState.DONE)
                _stateCurrent = _stateToStart;

            Debug.Log(DEBUG_LOG_PREFIX + "Progress Found: " + _stateToStart.ToString());
        }
        else
        {
            _stateToStart = eState.BOOT_CHECK;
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
        // _active comes from the base class; nothing advances while the mod is inactive.
        if (!_active) return;

        // The boot-check transition runs before the per-state polling, so a state entered here is
        // polled in the same frame.
        if (_continueWhenPoss)
            UpdateContinueWhenPoss();

        base.Update();
        _stateTimer += Time.deltaTime;

        switch (_stateCurrent)
        {
            case eState.ENSURE_NOM_TAB_SHOWN:
                // Polls every frame until the shop screen is actually showing. It then tops up
                // coins so the highlighted purchase is affordable: for example, a cost of 150 with
                // 100 coins adds 50, leaving exactly 150.
                if (ScreenShop._pInstance != null && ScreenShop._pInstance._pIsShowing)
                {
                    if (MergeManager._pInstance != null)
                    {
                        double cost = MergeManager._pInstance.GetPurchaseCost(1);
                        if (cost > ControllerCurrency._pCoins)
                        {
                            ControllerCurrency.CoinsAdd(cost - ControllerCurrency._pCoins, eEventReasonCurrencySoftGain.FTUE_REQUIREMENT,eEventCurrencyType.FREE);
                        }
                    }

                    // Advances even when MergeManager is missing, without a top-up.
                    SwitchToState(eState.HIGHLIGHT_PURCHSE_BUTTON);
                }
                break;
        }
    }


    //+-----------------------------------------------------------------------
    //| States
    //+-----------------------------------------------------------------------
    private void SwitchToState(eState nextState)
    {
        //-- Exit Current State
        //--
        switch (_stateCurrent)
        {
            case eState.SHOW_SHOP_BUTTON:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2.ClickHide();
                ScreenLayerFtue2.MessageHide();
                ScreenInRoom._OnShopButtonPressed -= OnShopPressed;
                break;

            case eState.HIGHLIGHT_PURCHSE_BUTTON:

                // Purchasing is switched off again after the single guided purchase, and
                // re-enabled only in OnFinishMod.
                GameFeaturePermissions.SetPermission(eFeature.SHOP_PURCHASE, false);

                // Passing null stops the target and click indicators from following the buy
                // button.
                ScreenLayerFtue2.TargetFollowRectTransform(null);
                ScreenLayerFtue2.ClickFollowRectTransform(null, 0f);

                if (ScreenShop._pInstance != null)
                    ScreenShop._pInstance.ClampOmListForFtue(false);

                ShopSlot._OnNomShopPurchaseAny -= OnNomPurchased;
                break;

            case eState.HIGHLIGHT_CLOSE:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2.ClickHide();
                ScreenShop._OnShopScreenClosed -= OnShopClosed;
                break;

            case eState.FINAL_NOTE:
                ScreenLayerFtue2.TargetHide();
                ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
                ScreenLayerFtue2.MessageHide();
                break;
        }

        //-- Switch States
        //--
        _stateCurrent = nextState;
        // The timer restarts on every change, including a switch to the same state.
        _stateTimer = 0f;
        Debug.Log(DEBUG_LOG_PREFIX + "Changed To State: " + _stateCurrent.ToString());

        //-- Enter Current State
        //--
        switch (_stateCurrent)
        {
            // Boot checks do nothing at once. They set the flag and wait, through
            // UpdateContinueWhenPoss, for the HUD to be on top.
            case eState.BOOT_CHECK:
            case eState.BOOT_CHECK_2:
                _continueWhenPoss = true;
                break;

            case eState.SHOW_SHOP_BUTTON:
                Debug.Log("PXWD FtueModShop SHOW_SHOP_BUTTON");

                // Shop opening is allowed from this point, so the highlighted button works.
                GameFeaturePermissions.SetPermission(eFeature.SHOP_OPEN, true);

                // If the hook is not found, no highlight is drawn, but the message and the event
                // subscription still happen, so pressing the button still advances.
                RectTransform tfInRoomShop = LookUpHook(ControllerFtue.eScreenHook.SHOP_BUTTON);
                if (tfInRoomShop != null)
                {
                    ScreenLayerFtue2.TargetCentreAndShow(tfInRoomShop, false);
                    ScreenLayerFtue2.ClickCentreAndShow(tfInRoomShop, true, 180f);
                }

                ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.SHOW_SHOP_BUTTON);

                ScreenInRoom._OnShopButtonPressed += OnShopPressed;
                break;

            case eState.ENSURE_NOM_TAB_SHOWN:
                GameFeaturePermissions.SetPermission(eFeature.SHOP_NOM_TAB, true);
                if (ScreenShop._pInstance != null)
                {
                    // Forces the tab switch and clamps the list. The clamp is released when
                    // leaving HIGHLIGHT_PURCHSE_BUTTON.
                    ScreenShop._pInstance.SwitchTab_OnClick(true);
                    ScreenShop._pInstance.ClampOmListForFtue(true);
                }
                break;

            case eState.HIGHLIGHT_PURCHSE_BUTTON:

                GameFeaturePermissions.SetPermission(eFeature.SHOP_PURCHASE, true);

                // _slotUsedInFtue is a static set elsewhere. If it or its hook is null, the
                // highlight is skipped, but the purchase event still advances the state.
                if (ShopSlot._slotUsedInFtue != null && ShopSlot._slotUsedInFtue._pBuyBtnFtueHook != null)
                {
                    ScreenLayerFtue2.TargetFollowRectTransform(ShopSlot._slotUsedInFtue._pBuyBtnFtueHook);
                    ScreenLayerFtue2.ClickFollowRectTransform(ShopSlot._slotUsedInFtue._pBuyBtnFtueHook, 0f);
                }

                // Any nom shop purchase advances the state, not only one from the highlighted
                // slot.
                ShopSlot._OnNomShopPurchaseAny += OnNomPurchased;
                break;

            case eState.HIGHLIGHT_CLOSE:

                // Closing is allowed from this point, so the player can follow the close
                // highlight.
                GameFeaturePermissions.SetPermission(eFeature.SHOP_CLOSE, true);

                RectTransform tfShopClose = LookUpHook(ControllerFtue.eScreenHook.SHOP_CLOSE);
                if (tfShopClose != null)
                {
                    ScreenLayerFtue2.TargetCentreAndShow(tfShopClose, false);
                    ScreenLayerFtue2.ClickCentreAndShow(tfShopClose, false, 300f);
                }

                ScreenShop._OnShopScreenClosed += OnShopClosed;
                break;

            case eState.FINAL_NOTE:
                RectTransform tfMergeBtn = LookUpHook(ControllerFtue.eScreenHook.QUICK_BUY_BUTTON);
                RectTransform tfInRoomShop2 = LookUpHook(ControllerFtue.eScreenHook.SHOP_BUTTON);
                if (tfMergeBtn != null && tfInRoomShop2 != null)
                {
                    // Targets the midpoint between the two buttons: for example, positions (100,0)
                    // and (300,0) give (200,0).
                    ScreenLayerFtue2.TargetCentreAndShow(tfMergeBtn.position + (tfInRoomShop2.position - tfMergeBtn.position) * 0.5f, false);
                }

                ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.SPENDING_ADVICE);
                ScreenLayerFtue2._OnMsgClose += OnMsgClose;
                break;
        }
        // Saving after every transition, and flushing with Save, means a restart resumes through
        // LoadProgress's mapping.
        SaveProgress(true);
    }

    /// <summary>
    /// Clears the flag only once the HUD is on top, then leaves the boot-check state. In any other
    /// state it just clears the flag.
    /// </summary>
    private void UpdateContinueWhenPoss()
    {
        if (ScreenHelper._pHudOnTop)
        {
            _continueWhenPoss = false;
            switch (_stateCurrent)
            {
                case eState.BOOT_CHECK:
                    SwitchToState(eState.SHOW_SHOP_BUTTON);
                    break;

                case eState.BOOT_CHECK_2:
                    // If _pShowFinalNotes is false, the spending note is skipped and the tutorial
                    // ends.
                    if (ControllerFtue._pShowFinalNotes)
                        SwitchToState(eState.FINAL_NOTE);
                    else
                        SwitchToState(eState.DONE);
                    break;
            }
        }
    }

    //+-----------------------------------------------------------------------
    //| UI Callbacks
    //+-----------------------------------------------------------------------
    private void OnShopPressed()
    {
        // Each handler is subscribed only while its state is active and is removed in that state's
        // exit step, so each one triggers its transition once.
        SwitchToState(eState.ENSURE_NOM_TAB_SHOWN);
    }
    private void OnNomPurchased(int nom)
    {
        SwitchToState(eState.HIGHLIGHT_CLOSE);
    }
    private void OnShopClosed()
    {
        SwitchToState(eState.BOOT_CHECK_2);
    }
    private void OnMsgClose()
    {
        SwitchToState(eState.DONE);
    }
}
