/*
 * Runs the nursery tutorial as a state machine. It points at the nursery button, then waits until
 * the player is in the nursery with no popups, no arriving nomballs and no camera arrival
 * animation. It then shows a message and may point toward the forest until the player leaves the
 * nursery. Starting grants the nursery and revokes shop, gift opening and achievements, and
 * OnFinishMod restores what was revoked. SwitchToState clears the old state's hooks, installs the
 * new ones and saves the state, while _promtForest decides whether closing the message leads to
 * the forest prompt or straight to DONE.
 */
using UnityEngine;

/**
 * Nursery (open/close required)
 */
public class FtueModNursery : FtueModBase
{
	private const string DEBUG_LOG_PREFIX		= "FtueModNursery - ";
	/// <summary>
	/// The current state is saved under this key as its eState integer value.
	/// </summary>
	private const string PREFS_KEY_MOD_STATE	= "FMN";
	private const float DELAY_WATCH_ANIM = 8f;
	
	private float _stateTimer;
	
	private eState _stateCurrent;
	/// <summary>
	/// LoadProgress sets this state, and OnStartMod uses it only when the module starts outside the
	/// intro video and nursery.
	/// </summary>
	private eState _stateToStart;
	
	/// <summary>
	/// This flag is set on entering BOOT_CHECK and cleared by UpdateContinueWhenPoss once the HUD
	/// is on top.
	/// </summary>
	private bool _continueWhenPoss;
	/// <summary>
	/// These record permissions held at start, so OnFinishMod re-grants only what OnStartMod
	/// revoked.
	/// </summary>
	private bool _wasAllowedNaturesGift;
	private bool _wasAllowedShop;
	private bool _wasAllowedAchis;
	
	/// <summary>
	/// This stays true unless the module started in the intro video or nursery. In that case
	/// closing the message finishes the module instead of entering PROMPT_FOREST.
	/// </summary>
	private bool _promtForest;
	
	// ---------------------------------------------------------------------
	// Public
	// ---------------------------------------------------------------------
	public override bool _pModFinished
	{
		get { return _stateCurrent == eState.DONE; }
	}
	
	public bool _pCanLeaveNursery
	{
		// This is true only in PROMPT_FOREST.
		get { return _stateCurrent==eState.PROMPT_FOREST; }
	}
	
	public override void OnStartMod()
	{
		base.OnStartMod();
		
		Debug.Log(DEBUG_LOG_PREFIX + "STARTING Module");
		
		// Ensure no overlap
		_promtForest = true;
		// The nursery is granted unconditionally and is not tracked for restoring.
		GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);
		
		// Remove permission for anything else
		{
			_wasAllowedShop = GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM);
			if (_wasAllowedShop)
				GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, false);
			_wasAllowedNaturesGift = GameFeaturePermissions.CheckPermission(eFeature.NATURE_GIFT_OPEN);
			if (_wasAllowedNaturesGift)
				GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN, false);
			_wasAllowedAchis = GameFeaturePermissions.CheckPermission(eFeature.ACHIS);
			if (_wasAllowedAchis)
				GameFeaturePermissions.SetPermission(eFeature.ACHIS, false);
		}

		// Starting in the intro video or nursery ignores the loaded state and restarts at
		// BOOT_CHECK without the forest prompt.
		if (ControllerLocation._pLocationCurrent==ControllerLocation.eLocation.INTRO_VIDEO
			|| ControllerLocation._pLocationCurrent==ControllerLocation.eLocation.NURSERY)
		{
			_promtForest = false;
			SwitchToState(eState.BOOT_CHECK);
			return;
		}

		SwitchToState(_stateToStart);
	}
	
	public override void OnFinishMod()
	{
		base.OnFinishMod();

		Debug.Log(DEBUG_LOG_PREFIX + "FINISHING Module");
		
		GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);

		if (_wasAllowedShop)
			GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
		if (_wasAllowedNaturesGift)
			GameFeaturePermissions.SetPermission(eFeature.NATURE_GIFT_OPEN, true);
		if (_wasAllowedAchis)
			GameFeaturePermissions.SetPermission(eFeature.ACHIS, true);

		GameFeaturePermissions.SavePermissions();
	}
	
	public override void ForceComplete()
	{
		// This grants the nursery and saves permissions directly, because OnFinishMod is not
		// called here. SwitchToState separately saves DONE.
		GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);
		SwitchToState(eState.DONE);
		GameFeaturePermissions.SavePermissions();
	}
	
	public override void UpdateShouldStart()
	{}

	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log(DEBUG_LOG_PREFIX + "Saving Progress");
		
		PlayerPrefsFacade._pInstance.SetInt(PREFS_KEY_MOD_STATE, (int)_stateCurrent);
		
		if( savePrefs )
			PlayerPrefsFacade._pInstance.Save();
	}
	
	protected override void LoadProgress()
	{
		Debug.Log( DEBUG_LOG_PREFIX + "Loading Progress" );
		
		if ( PlayerPrefsFacade._pInstance.HasKey(PREFS_KEY_MOD_STATE) )
		{
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt(PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK);
			// A saved button step restarts at BOOT_CHECK, and SHOW_CUTE_MSG or PROMPT_FOREST count
			// as finished. BOOT_CHECK or WAIT_FOR_ARRIVAL_AND_REVEAL resume at
			// WAIT_FOR_ARRIVAL_AND_REVEAL.
			if (_stateToStart==eState.HIGHLIGHT_NURSERY_BUTTON)
				_stateToStart = eState.BOOT_CHECK;
			else if (_stateToStart==eState.PROMPT_FOREST
			        || _stateToStart==eState.SHOW_CUTE_MSG)
				_stateToStart = eState.DONE;
			else if (_stateToStart!=eState.DONE)
				_stateToStart = eState.WAIT_FOR_ARRIVAL_AND_REVEAL;
			
			// Only DONE is applied at once, so _pModFinished reports it before the module starts.
			if ( _stateToStart == eState.DONE )
				_stateCurrent = _stateToStart;
			
			Debug.Log( DEBUG_LOG_PREFIX + "Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
			// With no save, the module starts by waiting for arrival and skips the button step.
			_stateToStart = eState.WAIT_FOR_ARRIVAL_AND_REVEAL;
			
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
		
		if(_continueWhenPoss)
		{
			UpdateContinueWhenPoss();
		}
		
		base.Update();
		
		_stateTimer += Time.deltaTime;

		switch(_stateCurrent)
		{
		// All four conditions are checked each frame, and the message appears on the first frame
		// they all hold.
		case(eState.WAIT_FOR_ARRIVAL_AND_REVEAL):
		{
			if (ControllerLocation._pLocationCurrent==ControllerLocation.eLocation.NURSERY
			    && ScreenHelper._pHudOnTop		// No popups (neg tut!?)
			    && !ActorDataNomball.AreAnyNomballsArriving()	// No nom balls coming this way?
			    && ControllerCamera._pCurrentModType!=eCameraMods.NURSERY_ARRIVE)	// Not mid animation
			{
				SwitchToState(eState.SHOW_CUTE_MSG);
			}

			break;
		}
		case(eState.PROMPT_FOREST):
		{
			// Leaving the nursery while the forest prompt is showing finishes the module.
			if (ControllerLocation._pLocationCurrent!=ControllerLocation.eLocation.NURSERY)
				SwitchToState(eState.DONE);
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
		case(eState.HIGHLIGHT_NURSERY_BUTTON):
		{
			ScreenLayerFtue2.TargetHide();
			ScreenLayerFtue2.ClickHide();
			ScreenInRoom._OnNurseryButtonPressed -= OnNurseryButtonPressed;
			break;
		}
		case(eState.SHOW_CUTE_MSG):
		{
			ScreenLayerFtue2.MessageHide();
			// OnMsgClose has already removed this handler, and removing an absent delegate from a
			// C# event does nothing.
			ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
			break;
		}
		case(eState.PROMPT_FOREST):
		{
			ScreenLayerFtue2.ClickHide();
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
		{
			// Nothing else happens until UpdateContinueWhenPoss sees the HUD on top.
			_continueWhenPoss = true;
			break;
		}
		case(eState.HIGHLIGHT_NURSERY_BUTTON):
		{
			RectTransform animObj = LookUpHook(ControllerFtue.eScreenHook.NURSERY);
			if (animObj!=null)
			{
				ScreenLayerFtue2.TargetCentreAndShow(animObj,false);
				ScreenLayerFtue2.ClickCentreAndShow(animObj,false,0f);
			}
			ScreenInRoom._OnNurseryButtonPressed += OnNurseryButtonPressed;
			break;
		}
		case(eState.SHOW_CUTE_MSG):
		{
			ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.NURSERY_FULL);
			ScreenLayerFtue2._OnMsgClose += OnMsgClose;
			break;
		}
		case(eState.PROMPT_FOREST):
		{
			RectTransform animObj = LookUpHook(ControllerFtue.eScreenHook.FOREST_FROM_NURSERY);
			if (animObj!=null)
			{
				// Only a click indicator follows the forest hook. It is hidden when the module
				// leaves PROMPT_FOREST.
				ScreenLayerFtue2.ClickFollowRectTransform(animObj,0f);
			}
			break;
		}
		}
		
		// Note the mod progress in case app closed now
		SaveProgress(true);
	}
	
	private void UpdateContinueWhenPoss()
	{
		switch(_stateCurrent)
		{
		case(eState.BOOT_CHECK):
		{
			// Until the HUD is on top, the flag stays set and this check repeats each frame.
			if(ScreenHelper._pHudOnTop)
			{
				_continueWhenPoss = false;
				SwitchToState(eState.HIGHLIGHT_NURSERY_BUTTON);
			}
			break;
		}
		}
	}
	
	private void OnNurseryButtonPressed()
	{
		// Unsubscribes before switching, so the handler runs only once per press.
		ScreenInRoom._OnNurseryButtonPressed -= OnNurseryButtonPressed;
		SwitchToState(eState.WAIT_FOR_ARRIVAL_AND_REVEAL);
	}
	
	private void OnMsgClose()
	{
		// Unsubscribing first stops one message close from advancing the state twice.
		ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
		if (_promtForest)
			SwitchToState(eState.PROMPT_FOREST);
		else SwitchToState(eState.DONE);
	}
	
	// ---------------------------------------------------------------------
	// Private types
	// ---------------------------------------------------------------------
	
	private enum eState
	{
		/** State is actual state */
		BOOT_CHECK,
		HIGHLIGHT_NURSERY_BUTTON,
		WAIT_FOR_ARRIVAL_AND_REVEAL,
		SHOW_CUTE_MSG,
		PROMPT_FOREST,
		DONE
	}
}
