/*
 * Tutorial module that spawns a chest, prompts the player to tap it, waits for its reward, and
 * then may show an advice note. It starts once the floating chest is unlocked, or, when the
 * player-level feature is off, a high enough monster index has been seen. Free gifts are switched
 * off while it runs: OnStartMod disables them, and OnFinishMod re-enables them and saves
 * permissions. SwitchToState removes each state's event handlers on exit and adds the new state's
 * handlers on entry. Events from the chest spawner, the chest actor, the chest controller and the
 * tutorial overlay drive the later transitions. LoadProgress relies on enum order when it maps
 * saved states back to a restart point.
 */
using UnityEngine;

public class FtueModFloatingChest : FtueModBase
{
	// MEMBER VARS

	private const string DEBUG_LOG_PREFIX = "FtueModFloatingChest - ";
	private const string PREFS_KEY_MOD_STATE = "FMFC2";

	private const float TIME_AFTER_NOM_LEVEL_TO_ALLOW_START = 5;

	/// <summary>
	/// Order matters: LoadProgress compares with BOOT_CHECK, so every value declared before it
	/// restarts the chest sequence, and the saved ints depend on declaration order.
	/// </summary>
	private enum eState
	{	WAIT_FOR_CHEST_CONTROLLER,
		SPAWN_CHEST,
		DISPLAY_TAP_MSG,
		WAIT_FOR_SCREEN_CLOSE,
		BOOT_CHECK,
		FINAL_NOTE,
		DONE,
	}
	private float				_stateTimer;
	private eState 				_stateCurrent;
	private eState				_stateToStart;
	private bool				_continueWhenPoss;
	private float				_timeSinceNomLevel;

	//
	// ACCESSORS
	// 


	public override bool _pModFinished
	{
		get
		{	
			return (_stateCurrent == eState.DONE);
		}
	}
	public override bool _pShouldStart
	{	
		get
		{
			if ( _stateCurrent == eState.DONE )					{	return false;	}
			if ( MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds )	{	return false;	}
			if ( ControllerBoss._pIsBossActive )				{	return false;	}
			if ( ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM )	{	return false;	}
			if ( ScreenHelper._pHudOnTop == false )				{	return false;	}
			// Also blocks the start when MergeManager exists and reports no free merge slot.
			if ( MergeManager._pInstance != null && !MergeManager._pInstance.IsThereFreeMergeSlot() )	{	return false;	}

			if( _timeSinceNomLevel < TIME_AFTER_NOM_LEVEL_TO_ALLOW_START )	{	return false;	}

			return true;
		}
	}

	//
	// METHODS
	// 

	public override void OnStartMod()
	{
		base.OnStartMod();

		Debug.Log("FtueModFloatingChest - STARTING Module");

		// Temporarily disable free gifts.
		GameFeaturePermissions.SetPermission( eFeature.FREE_GIFTS, false );

		SwitchToState( _stateToStart );
	}

	public override void OnFinishMod()
	{
		base.OnFinishMod();

		// Undoes the disable from OnStartMod, and SavePermissions stores the restored permission.
		GameFeaturePermissions.SetPermission( eFeature.FREE_GIFTS, true );
		GameFeaturePermissions.SavePermissions();

		Debug.Log("FtueModFloatingChest - FINISHING Module");
	}

	/// <summary>
	/// Uses SwitchToState so the current state's exit step detaches its handlers and hides overlays
	/// before DONE is saved.
	/// </summary>
	public override void ForceComplete()
	{
		SwitchToState( eState.DONE );
	}

	public override void UpdateShouldStart()
	{
		if (_pModFinished)	{	return;	}

		if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM)	{	return;	}
		if ( ScreenHelper._pHudOnTop == false )				{	return;	}
		if ( GameData._pInstance 		== null )			{	return;	}

		if( GameData._pInstance._pUsePlayerLevelFeature )
		{
			if( !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_FloatingChest )			{	return; }
		}
		else
		{
			if( ControllerLevel._pHighestMonsterIndexSeen < GameData._pInstance._nommieLevelToGainChests - 1 )	{   return; }
		}

		// Never reset, so the five seconds can be gathered over separate visits; leaving the room
		// or covering the HUD only pauses it.
		_timeSinceNomLevel += Time.deltaTime;
	}

	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log("FtueModFloatingChest - Saving Progress");

		PlayerPrefsFacade._pInstance.SetInt( PREFS_KEY_MOD_STATE, (int)_stateCurrent );
		
		if (savePrefs)
			PlayerPrefsFacade._pInstance.Save();
	}

	protected override void LoadProgress()
	{
		Debug.Log("FtueModFloatingChest - Loading Progress");

		if( PlayerPrefsFacade._pInstance.HasKey( PREFS_KEY_MOD_STATE ) )
		{
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt( PREFS_KEY_MOD_STATE, (int)eState.WAIT_FOR_CHEST_CONTROLLER );
			if( _stateToStart < eState.BOOT_CHECK )	{	_stateToStart = eState.WAIT_FOR_CHEST_CONTROLLER; }	// Take them back to spawning the chest, because we can't reconstruct all the callbacks.
			else if( _stateToStart == eState.FINAL_NOTE ) { _stateToStart = eState.BOOT_CHECK; } // Rerun the boot check.
			if( _stateToStart == eState.DONE )
			{
				_stateCurrent = _stateToStart;
			}

			Debug.Log("FtueModFloatingChest - Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
			_stateToStart = eState.WAIT_FOR_CHEST_CONTROLLER;

			Debug.Log("FtueModFloatingChest - No Progress Found" );
		}
	}

	protected override void DeleteProgress()
	{
		Debug.Log("FtueModFloatingChest - Deleting Progress");

		PlayerPrefsFacade._pInstance.DeleteKey( PREFS_KEY_MOD_STATE );
	}

	public override void Update()
	{
		if( !_active )
			return;

		if ( _continueWhenPoss )
		{
			UpdateContinueWhenPoss();
		}

		base.Update();

		_stateTimer += Time.deltaTime;
		
		switch( _stateCurrent )
		{
			case eState.WAIT_FOR_CHEST_CONTROLLER:		// Keep trying to spawn the chest...
			{
				// Polled on every Update until the chest controller exists and the HUD is on top.
				if( TreasureChestController._pExists && ScreenHelper._pHudOnTop )
				{
					SwitchToState( eState.SPAWN_CHEST );
				}			
			}
			break;
		}
	}
	
	private void SwitchToState( eState nextState )
	{
		switch( _stateCurrent )
		{
			case eState.SPAWN_CHEST:
				MoveChestSpawn._OnChestSpawned -= OnChestSpawned;
			break;
			case eState.DISPLAY_TAP_MSG:
				ScreenLayerFtue2.TargetHide();	
				ScreenLayerFtue2.ClickHide();
				ScreenLayerFtue2.MessageHide();
				ActorLogicChest._OnChestTapped -= OnChestTapped;
			break;
			case eState.WAIT_FOR_SCREEN_CLOSE:
				TreasureChestController._OnGiveReward -= OnRewardGiven;
			break;
			case eState.FINAL_NOTE:
				ScreenLayerFtue2.TargetHide();
				ScreenLayerFtue2.MessageHide();
				ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
			break;
		}

		_stateCurrent = nextState;
		_stateTimer = 0.0f;
		
		Debug.Log("FtueModFloatingChest - Changed To State: " + _stateCurrent.ToString() );

		switch( _stateCurrent )
		{
			case eState.SPAWN_CHEST:
				// Attaches before checking for an active chest. If one exists, the nested call's
				// SPAWN_CHEST exit step detaches the handler again. The return then skips the
				// outer SaveProgress, because the nested call already saved DISPLAY_TAP_MSG.
				MoveChestSpawn._OnChestSpawned += OnChestSpawned;
				if( TreasureChestController._activeChest != null )
				{
					SwitchToState( eState.DISPLAY_TAP_MSG );
					return;
				}
				else
				{
					// When spawning, OnChestSpawned later sets _continueWhenPoss, and
					// UpdateContinueWhenPoss moves to DISPLAY_TAP_MSG once the HUD is on top.
					TreasureChestController.SpawnChestForFtue();
				}
			break;

			case eState.DISPLAY_TAP_MSG:
				GameFeaturePermissions.SetPermission( eFeature.FLOATING_CHEST, true );
				// Dereferences _activeChest, so this state is entered only from SPAWN_CHEST,
				// either with a chest already active or after the spawn event.
				ScreenLayerFtue2.TargetFollowWorldSpaceTransform( TreasureChestController._activeChest._pTargetTrans );
				ScreenLayerFtue2.ClickFollowWorldSpaceTransform( TreasureChestController._activeChest._pTargetTrans, 0f );

				ControllerFtue._pInstance.DisplayFtueMessage( ControllerFtue.eMessageInstance.FLOATING_CHEST_ARRIVE );

				// A tap moves on to WAIT_FOR_SCREEN_CLOSE, whose entry step attaches the reward
				// handler.
				ActorLogicChest._OnChestTapped += OnChestTapped;
			break;

			case eState.WAIT_FOR_SCREEN_CLOSE:
				TreasureChestController._OnGiveReward += OnRewardGiven;
			break;

			case eState.BOOT_CHECK:
				// The flag makes Update call UpdateContinueWhenPoss, which chooses between the
				// advice note and DONE once the HUD is on top.
				_continueWhenPoss = true;
			break;

			case eState.FINAL_NOTE:
				RectTransform gameObjectScreenSel = LookUpHook( ControllerFtue.eScreenHook.CENTER_PLAY_AREA );
				if( gameObjectScreenSel != null )
				{
					ScreenLayerFtue2.TargetCentreAndShow( gameObjectScreenSel, true );
				}

				ControllerFtue._pInstance.DisplayFtueMessage( ControllerFtue.eMessageInstance.FLOATING_CHEST_ADVICE );

				// Attached on entry and detached in the FINAL_NOTE exit step.
				ScreenLayerFtue2._OnMsgClose += OnMsgClose;
			break;
		}
		
		// Every transition saves the new state and flushes prefs.
		SaveProgress( true );
	}

	private void UpdateContinueWhenPoss()
	{
		if( ScreenHelper._pHudOnTop == false )
			return;

		// The flag is cleared only once the HUD is on top, so the check repeats on every Update
		// until then; it serves both the spawned-chest and boot-check waits.
		_continueWhenPoss = false;

		switch( _stateCurrent )
		{
			case eState.SPAWN_CHEST:
				SwitchToState( eState.DISPLAY_TAP_MSG );
			break;
			// Shows the advice note only when ControllerFtue._pShowFinalNotes is true; otherwise
			// the module finishes at once.
			case eState.BOOT_CHECK:	if( ControllerFtue._pShowFinalNotes == true ) 	{	SwitchToState( eState.FINAL_NOTE ); }		else 	{	SwitchToState( eState.DONE );	}	break;
		}
	}

	private void OnChestSpawned()
	{
		_continueWhenPoss = true;
	}

	private void OnChestTapped()
	{
		SwitchToState( eState.WAIT_FOR_SCREEN_CLOSE );
	}

	/// <summary>
	/// The arguments are not read: any reward event moves on to BOOT_CHECK, and the exit step
	/// detaches this handler.
	/// </summary>
	private void OnRewardGiven( bool size, eEventReasonNomCreate reason, eEventCurrencyType currency )
	{
		SwitchToState( eState.BOOT_CHECK );
	}

	private void OnMsgClose()
	{
		// Closing the advice note finishes the module; the FINAL_NOTE exit step hides the overlays
		// and detaches this handler.
		SwitchToState( eState.DONE );
	}
}
