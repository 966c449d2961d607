/*
 * Tutorial module that points at the dust display once the nursery is unlocked, or, when the
 * player-level feature is off, once a high enough monster index has been seen, and three seconds
 * of counted time have passed. On start it tops the player's dust up to the standard egg dust
 * cost. It then runs BOOT_CHECK, which waits for the HUD to be on top and enters SHOW_DUST. There
 * a highlight on the dust hook and a message are shown, and closing the message moves to DONE.
 * Both leaving SHOW_DUST and finishing the module grant the nursery permission. Progress is saved
 * as the state int, and any saved state before DONE restarts at BOOT_CHECK.
 */
using UnityEngine;

public class FtueModDust : FtueModBase
{
	// MEMBER VARS

	private const string DEBUG_LOG_PREFIX = "FtueModAdGiftBar - ";
	private const string PREFS_KEY_MOD_STATE = "FMDAN";

	/// <summary>
	/// Seconds of counted time needed before _pShouldStart allows a start; UpdateShouldStart resets
	/// the count to zero whenever the unlock condition fails.
	/// </summary>
	private const float TIME_AFTER_LEVEL_TO_ALLOW_START = 3;

	private enum eState
	{	BOOT_CHECK,
		SHOW_DUST,
		DONE,
	}
	private float				_stateTimer;
	private eState 				_stateCurrent;
	private eState				_stateToStart;
	private bool				_continueWhenPoss;
	private float				_timeSinceCorrectLevel;
	private bool				_wasAllowedNaturesGift;
	private bool				_wasAllowedShop;
	private bool 				_wasAllowedAchis;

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
			if ( ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM )	{	return false;	}
			if ( ScreenHelper._pHudOnTop == false )				{	return false;	}
			if ( MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds )	{	return false;	}
			if ( ControllerBoss._pIsBossActive )				{	return false;	}

			// Repeats the nursery check in player-level mode, so counted time alone cannot start
			// the module if the unlock no longer holds.
			if( GameData._pInstance._pUsePlayerLevelFeature )
			{
				if( !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_Nursery )			{	return false; }
			}

			if( _timeSinceCorrectLevel < TIME_AFTER_LEVEL_TO_ALLOW_START )	{	return false;	}

			return true;
		}
	}

	//
	// METHODS
	// 

	public override void OnStartMod()
	{
		base.OnStartMod();

		Debug.Log("FtueModAdGiftBar - STARTING Module");

		// Artificially top up dust to at least egg dust cost, before the message that mentions you have a bunch of dust.
		// Otherwise it would mention 'x3', and the player might be confused because they have no dust.

		if( ControllerCurrency._pDusts < (ulong)GameData._pInstance._pDustCostEggStandard )
		{
			// Adds exactly the shortfall. With 40 dust and a cost of 100, it adds 60 and leaves
			// 100. The ulong subtraction cannot wrap, because this branch runs only when dust is
			// below the cost.
			ControllerCurrency.DustsAdd( ((ulong)GameData._pInstance._pDustCostEggStandard) - ControllerCurrency._pDusts, eEventReasonCurrencySoftGain.FTUE_REQUIREMENT, eEventCurrencyType.DUST );
		}

		SwitchToState( _stateToStart );
	}

	public override void OnFinishMod()
	{
		base.OnFinishMod();

		Debug.Log("FtueModAdGiftBar - FINISHING Module");

		// Ensure that the nursery button is enabled.
		GameFeaturePermissions.SetPermission( eFeature.NURSERY, true );
	}

	/// <summary>
	/// Goes through SwitchToState, so if SHOW_DUST is active its overlays and handler are removed
	/// and the nursery permission is granted before DONE is saved.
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
		if ( ControllerPlayerLevel._pInstance 		== null )			{	return;	}

		if( GameData._pInstance._pUsePlayerLevelFeature )
		{
			if( !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_Nursery )	
			{	_timeSinceCorrectLevel = 0.0f; return; }
		}
		else
		{
			// Offset by one: with _nommieLevelToGainNursery at 5, the check passes once index 4 or
			// higher has been seen.
			if( ControllerLevel._pHighestMonsterIndexSeen < GameData._pInstance._nommieLevelToGainNursery - 1 )
			{
				// Resetting here means the three seconds must follow an unbroken run of the unlock
				// condition; leaving the room or covering the HUD returns earlier and only pauses
				// the count.
				_timeSinceCorrectLevel = 0.0f; return; 
			}
		}
		_timeSinceCorrectLevel += Time.deltaTime;
	}

	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log("FtueModAdGiftBar - Saving Progress");

		PlayerPrefsFacade._pInstance.SetInt( PREFS_KEY_MOD_STATE, (int)_stateCurrent );
		
		if (savePrefs)
			PlayerPrefsFacade._pInstance.Save();
	}

	protected override void LoadProgress()
	{
		Debug.Log("FtueModAdGiftBar - Loading Progress");

		if( PlayerPrefsFacade._pInstance.HasKey( PREFS_KEY_MOD_STATE ) )
		{
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt( PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK );
			// BOOT_CHECK and SHOW_DUST both map to BOOT_CHECK, so an interrupted prompt is shown
			// again; only DONE is kept and applied to _stateCurrent.
			if( _stateToStart <= eState.SHOW_DUST )
			{   _stateToStart = eState.BOOT_CHECK;  }
			if( _stateToStart == eState.DONE )
			{
				_stateCurrent = _stateToStart;
			}

			Debug.Log("FtueModAdGiftBar - Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
			_stateToStart = eState.BOOT_CHECK;

			Debug.Log("FtueModAdGiftBar - No Progress Found" );
		}
	}

	protected override void DeleteProgress()
	{
		Debug.Log("FtueModAdGiftBar - Deleting Progress");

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
			case eState.DONE:
			{
				break;
			}
		}
	}
	
	private void SwitchToState( eState nextState )
	{
		switch( _stateCurrent )
		{
			// Exit step runs before _stateCurrent changes, so every way out of SHOW_DUST hides the
			// overlays, detaches the message handler and grants the nursery permission.
			case eState.SHOW_DUST:
				ScreenLayerFtue2.TargetHide();
				ScreenLayerFtue2.MessageHide();
				ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
				GameFeaturePermissions.SetPermission( eFeature.NURSERY, true );
				break;
		}

		_stateCurrent = nextState;
		_stateTimer = 0.0f;

		Debug.Log("FtueModAdGiftBar - Changed To State: " + _stateCurrent.ToString() );

		switch( _stateCurrent )
		{
			case eState.BOOT_CHECK:
				// The flag makes Update call UpdateContinueWhenPoss, which waits for the HUD to be
				// on top before showing the dust prompt.
				_continueWhenPoss = true;
			break;

			case eState.SHOW_DUST:
				RectTransform gameObjectDustScreenSel = LookUpHook( ControllerFtue.eScreenHook.DUST );
				if( gameObjectDustScreenSel != null )
				{
					ScreenLayerFtue2.TargetCentreAndShow( gameObjectDustScreenSel, true );
				}

				ControllerFtue._pInstance.DisplayFtueMessage( ControllerFtue.eMessageInstance.DUST_SHOW );

				// This is removed on exiting the state, and first in OnMsgClose.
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
		// until then.
		_continueWhenPoss = false;

		switch( _stateCurrent )
		{
			case eState.BOOT_CHECK:
			{	
				SwitchToState( eState.SHOW_DUST );
				break;
			}
		}
	}

	private void OnMsgClose()
	{
		// Detaches before switching, so a second close event cannot run this again; the SHOW_DUST
		// exit step then removes it once more, which does nothing for a handler no longer
		// attached.
		ScreenLayerFtue2._OnMsgClose -= OnMsgClose;
		SwitchToState( eState.DONE );
	}
}
