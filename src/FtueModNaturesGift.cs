/*
 * Runs the Nature's Gift tutorial as a state machine whose start is gated by _pShouldStart: the
 * player must be in the nursery, the HUD must be on top, no boss or double-reward ad may be
 * active, and at least 5 seconds must have built up in UpdateShouldStart. On start it revokes
 * achievements, premium shop and nursery. It then points at the gift button, waits for the gift
 * screen, hints the three gifts, waits for a reward and optionally shows a closing message. Each
 * SwitchToState call removes the old state's hooks, installs the new state's hooks and saves the
 * state, so LoadProgress can pick a resume point after a restart.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Nature's Gift (open/close required, timer optional?, select 1, collect)
 */
public class FtueModNaturesGift : FtueModBase
{
	private const string DEBUG_LOG_PREFIX		= "FtueModNaturesGift - ";
	/// <summary>
	/// The current state is saved under this key as its eState integer value.
	/// </summary>
	private const string PREFS_KEY_MOD_STATE	= "FMNG2";
	/// <summary>
	/// The number of seconds _timeSinceNomLevel must reach before _pShouldStart can return true.
	/// </summary>
	private const float TIME_AFTER_NOM_LEVEL_TO_ALLOW_START = 5f;

	private float _stateTimer;

	private eState _stateCurrent;
	/// <summary>
	/// LoadProgress chooses this state and OnStartMod enters it.
	/// </summary>
	private eState _stateToStart;

	/// <summary>
	/// This flag is set on entering BOOT_CHECK or BOOT_CHECK_2. While it is set, Update calls
	/// UpdateContinueWhenPoss each frame until the HUD is on top.
	/// </summary>
	private bool _continueWhenPoss;

	/// <summary>
	/// These record whether each feature was permitted when the module started, so OnFinishMod
	/// re-grants only the ones this class revoked.
	/// </summary>
	private bool _wasAllowedAchis;
	private bool _wasAllowedShop;
	private bool _wasAllowedNursery;

	/// <summary>
	/// This total is cumulative and is never reset. It grows only on frames that pass
	/// UpdateShouldStart's checks, so 3 seconds, then a trip away, then 2 more seconds reaches the
	/// 5-second threshold.
	/// </summary>
	private float _timeSinceNomLevel = 0f;

	// ---------------------------------------------------------------------
	// Public
	// ---------------------------------------------------------------------
	public override bool _pModFinished
	{
		// This is also true straight after LoadProgress reads a saved DONE, because that path sets
		// _stateCurrent directly.
		get { return _stateCurrent == eState.DONE; }
	}

	public override bool _pShouldStart
	{
		get
		{
			if (_stateCurrent == eState.DONE)
				return false;

			// Disable during double rewards
			if (MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds)
				return false;

			// New: dont start during boss battle
			if (ControllerBoss._pIsBossActive)
				return false;
			// Dont start in foerst
			if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.NURSERY)
				return false;

			// Dont start if popups
			if (!ScreenHelper._pHudOnTop)
				return false;

			return _timeSinceNomLevel >= TIME_AFTER_NOM_LEVEL_TO_ALLOW_START;
			}
	}

	//                     
	// FtueModBase -------
	//                     
	public override void OnStartMod()
	{
		base.OnStartMod();

		Debug.Log(DEBUG_LOG_PREFIX + "STARTING Module");

		// Locking Achis since level orientated
		_wasAllowedAchis = GameFeaturePermissions.CheckPermission(eFeature.ACHIS);
		// Each feature is checked before it is revoked, so one that was already off stays off
		// after the module finishes.
		if (_wasAllowedAchis)
			GameFeaturePermissions.SetPermission(eFeature.ACHIS, false);

		// Locking shop since level orientated
		_wasAllowedShop = GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM);
		if (_wasAllowedShop)
			GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, false);
		
		// Locking nursery since level orientated
		_wasAllowedNursery = GameFeaturePermissions.CheckPermission(eFeature.NURSERY);
		if (_wasAllowedNursery)
			GameFeaturePermissions.SetPermission(eFeature.NURSERY, false);

		// Entering a BOOT state only sets _continueWhenPoss, so the real step begins once the HUD
		// is on top.
		SwitchToState(_stateToStart);
	}

	public override void OnFinishMod()
	{
		base.OnFinishMod();

		// Ensure allowed to close/open etcs
		GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN, true);
		GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_CLOSE, true);

		// Returning locked icons
		if(_wasAllowedShop)
			GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
		
		if(_wasAllowedAchis)
			GameFeaturePermissions.SetPermission(eFeature.ACHIS, true);
		
		if(_wasAllowedNursery)
			GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);

		// This persists the restored permissions. SaveProgress only stores the state.
		GameFeaturePermissions.SavePermissions();

		Debug.Log(DEBUG_LOG_PREFIX + "FINISHING Module");
	}

	public override void ForceComplete()
	{
		// Goes through SwitchToState, so the current state's exit hooks run. The feature
		// permissions are restored by OnFinishMod.
		SwitchToState(eState.DONE);
	}

	public override void UpdateShouldStart()
	{
		if( _pModFinished )
			return;

		if( ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.NURSERY )
			return;

		if( !ScreenHelper._pHudOnTop )
			return;

		if (GameData._pInstance == null)
			return;

		if (NaturesGiftManager._pInstance == null)
			return;

		if (!NaturesGiftManager._pInstance._pCanShowNaturesGift)
			return;

		// Time is added only on frames where every check above passes.
		_timeSinceNomLevel += Time.deltaTime;
	}

	//                     
	// ModuleSaveableBase -
	//                     
	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log(DEBUG_LOG_PREFIX + "Saving Progress");

		// Simple enum as int
		PlayerPrefsFacade._pInstance.SetInt(PREFS_KEY_MOD_STATE, (int)_stateCurrent);

		if( savePrefs )
			PlayerPrefsFacade._pInstance.Save();
	}
	
	protected override void LoadProgress()
	{
		Debug.Log( DEBUG_LOG_PREFIX + "Loading Progress" );

		if ( PlayerPrefsFacade._pInstance.HasKey(PREFS_KEY_MOD_STATE) )
		{
			// Saved states from BOOT_CHECK through HIGHLIGHT_COLLECT restart at BOOT_CHECK, while
			// BOOT_CHECK_2 and FINAL_NOTE resume at BOOT_CHECK_2. For example, a saved
			// SHOW_FINGER_SELECTION restarts from the button. This relies on the order of the
			// eState members.
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt(PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK);

			// Fix for previous version of ftue
			if (_stateToStart<=eState.HIGHLIGHT_COLLECT)
				_stateToStart = eState.BOOT_CHECK;
			else if (_stateToStart!=eState.DONE)
				_stateToStart = eState.BOOT_CHECK_2;

			// Only DONE is applied at once, so _pModFinished and _pShouldStart see it. Other
			// states wait for OnStartMod.
			if ( _stateToStart == eState.DONE )
				_stateCurrent = _stateToStart;

			Debug.Log( DEBUG_LOG_PREFIX + "Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
			_stateToStart = eState.BOOT_CHECK;

			Debug.Log( DEBUG_LOG_PREFIX + "No Progress Found" );
		}
	}
	
	protected override void DeleteProgress()
	{
		Debug.Log(DEBUG_LOG_PREFIX + "Deleting Progress");

		PlayerPrefsFacade._pInstance.DeleteKey(PREFS_KEY_MOD_STATE);
	}

	//                     
	// MonoBehaviour ------
	//                     
	public override void Update()
	{
		if(!_active)
			return;

		// This runs before base.Update and before the per-state polling below.
		if(_continueWhenPoss)
		{
			UpdateContinueWhenPoss();
		}

        base.Update();

		_stateTimer += Time.deltaTime;

		// Only ENSURE_SCREEN_OPEN is polled here. The other states advance through event handlers
		// or UpdateContinueWhenPoss.
		switch(_stateCurrent)
		{
		case(eState.ENSURE_SCREEN_OPEN):
		{
			if (Screen_NaturesGift._pInstance!=null && Screen_NaturesGift._pInstance._pIsShowing)
			{
				SwitchToState(eState.SHOW_FINGER_SELECTION);
			}
			break;
		}
		}
	}

	//                     
	// Private -----------
	//                     
	private void SwitchToState(eState nextState)
	{
		// Clear unnescessary hooks
		switch(_stateCurrent)
		{
		case(eState.SHOW_BUTTON):
		{
			// Opening the gift is revoked once the button step ends, and OnFinishMod grants it
			// again.
			GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN,false);
			ScreenLayerFtue2.TargetHide();
			ScreenLayerFtue2.ClickHide();
			ScreenLayerFtue2.MessageHide();
			// Unsubscribing stops a later button press from re-entering ENSURE_SCREEN_OPEN.
			ScreenInRoom._OnNaturesGiftButtonPressed -= OnBtnPressed;
			break;
		}
		case(eState.SHOW_FINGER_SELECTION):
		{
			FtueMultiPointFinger.HideHint();
			ScreenLayerFtue2.TargetBlocksUnfocusedTaps(true);
			ScreenLayerFtue2.TargetFollowRectTransform(null);
			// Dropping this handler keeps a later selection from re-entering HIGHLIGHT_COLLECT.
			Screen_NaturesGift._OnMushroomSelected -= OnMushyShroomSelected;
			break;
		}
		case(eState.HIGHLIGHT_COLLECT):
		{
			Screen_NaturesGift._OnRewardGiven -= OnRewardGiven;
			break;
		}
		case(eState.FINAL_NOTE):
		{
			ScreenLayerFtue2.TargetHide();
			ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
			ScreenLayerFtue2.MessageHide();
			break;
		}
		}

		// Move state
		_stateCurrent = nextState;
		_stateTimer = 0f;

		Debug.Log(DEBUG_LOG_PREFIX + "Changed To State: " + _stateCurrent.ToString());

		// Set up hooks
		switch(_stateCurrent)
		{
		case(eState.BOOT_CHECK):
		case(eState.BOOT_CHECK_2):
		{
			_continueWhenPoss = true;
			break;
		}
		case(eState.SHOW_BUTTON):
		{
			if (NaturesGiftManager._pInstance!=null)
			{
				// Rewards are calculated before the button is highlighted and the player is
				// invited to open the gift.
				NaturesGiftManager._pInstance.CalculateRewards();
			}
			
			GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN,true);
			RectTransform animObj = LookUpHook(ControllerFtue.eScreenHook.NATURES_GIFT);
			if (animObj!=null)
			{
				ScreenLayerFtue2.TargetCentreAndShow(animObj,false);
				ScreenLayerFtue2.ClickCentreAndShow(animObj,true,320f);
			}
			ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.NATURES_GIFT_SHOW);
			ScreenInRoom._OnNaturesGiftButtonPressed += OnBtnPressed;
			break;
		}
		case(eState.SHOW_FINGER_SELECTION):
		{
			// The finger hint cycles over the three gift hooks, and the FTUE layer target then
			// follows the finger's transform.
			FtueMultiPointFinger.ShowHint(new List<RectTransform> {
				LookUpHook(ControllerFtue.eScreenHook.GIFT_1),
				LookUpHook(ControllerFtue.eScreenHook.GIFT_2),
				LookUpHook(ControllerFtue.eScreenHook.GIFT_3)},
				true);
			ScreenLayerFtue2.TargetBlocksUnfocusedTaps(false);
			ScreenLayerFtue2.TargetFollowRectTransform(FtueMultiPointFinger._pFollowTransform);
			Screen_NaturesGift._OnMushroomSelected += OnMushyShroomSelected;
			// Closing is revoked while a gift is chosen and granted again on entering
			// HIGHLIGHT_COLLECT.
			GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_CLOSE,false);
			break;
		}
		case(eState.HIGHLIGHT_COLLECT):
		{
			GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_CLOSE,true);
			// There is no null check here. The only path to this state passes through
			// ENSURE_SCREEN_OPEN, which confirmed the screen instance exists.
			Screen_NaturesGift._pInstance.ShowFtue();
			Screen_NaturesGift._OnRewardGiven += OnRewardGiven;
			break;
		}
		case(eState.FINAL_NOTE):
		{
			RectTransform worldSpace = LookUpHook(ControllerFtue.eScreenHook.CENTER_PLAY_AREA);
			if (worldSpace!=null)
			{
				ScreenLayerFtue2.TargetCentreAndShow(worldSpace,true);
			}
			ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.NATURES_GIFT_ADVICE);
			ScreenLayerFtue2._OnMsgClose += OnMsgClose;
			break;
		}
		}

		// Note the mod progress in case app closed now
		SaveProgress(true);
	}

	private void UpdateContinueWhenPoss()
	{
		// If the HUD is not on top, the flag stays set and the check runs again next frame.
		if(ScreenHelper._pHudOnTop)
		{
			_continueWhenPoss = false;
			switch(_stateCurrent)
			{
			case(eState.BOOT_CHECK):
			{
				SwitchToState(eState.SHOW_BUTTON);
				break;
			}
			case(eState.BOOT_CHECK_2):
			{
				// _pShowFinalNotes decides whether the advice message is shown before the module
				// finishes.
				if (ControllerFtue._pShowFinalNotes)
				{
					SwitchToState(eState.FINAL_NOTE);
				}
				else
				{
					SwitchToState(eState.DONE);
				}
				break;
			}
			default:
			{
				break;
			}
			}
		}
	}

	private void OnBtnPressed()
	{
		SwitchToState(eState.ENSURE_SCREEN_OPEN);
	}

	private void OnMushyShroomSelected()
	{
		SwitchToState(eState.HIGHLIGHT_COLLECT);
	}

	private void OnRewardGiven()
	{
		// Returning to BOOT_CHECK_2 makes the final step wait until the HUD is back on top.
		SwitchToState(eState.BOOT_CHECK_2);
	}

	private void OnMsgClose()
	{
		SwitchToState(eState.DONE);
	}
	
	// ---------------------------------------------------------------------
	// Private types
	// ---------------------------------------------------------------------
	
	private enum eState
	{
		/** State is actual state */
		BOOT_CHECK,
		/// <summary>
		/// The declaration order matters, because states are saved as integers and LoadProgress
		/// compares them with &lt;=.
		/// </summary>
		SHOW_BUTTON,
		ENSURE_SCREEN_OPEN,
		SHOW_FINGER_SELECTION,
		HIGHLIGHT_COLLECT,
		BOOT_CHECK_2,
		FINAL_NOTE,
		DONE
	}
}
