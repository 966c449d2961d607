/*
 * Tutorial module that grants the daily-present feature permission after five seconds of counted
 * room time. Time is counted once the 24-hour chest is unlocked when the player-level feature is
 * in use, or otherwise once a high enough monster index has been seen. OnStartMod enters the
 * loaded state. From BOOT_CHECK it waits for the HUD to be on top, moves to SET_PERMISSION, which
 * sets the permission, and on the next Update moves to DONE. Each transition saves the state to
 * prefs. On load, any saved state other than DONE restarts at BOOT_CHECK.
 */
using UnityEngine;

public class FtueModDailyPresent : FtueModBase
{
	// MEMBER VARS

	private const string DEBUG_LOG_PREFIX = "FtueModDailyPresent - ";
	private const string PREFS_KEY_MOD_STATE = "FMDP2";

	/// <summary>
	/// Seconds of counted time needed before _pShouldStart allows a start.
	/// </summary>
	private const float TIME_AFTER_NOM_LEVEL_TO_ALLOW_START = 5;

	private enum eState
	{	BOOT_CHECK,
		SET_PERMISSION,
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
			// Each guard blocks the start while something else holds the screen: the
			// reward-double-ads flag, an active boss, a location other than the room, or a screen
			// above the HUD.
			if ( MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds )	{	return false;	}
			if ( ControllerBoss._pIsBossActive )				{	return false;	}
			if ( ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM )	{	return false;	}
			if ( ScreenHelper._pHudOnTop == false )				{	return false;	}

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

		Debug.Log("FtueModDailyPresent - STARTING Module");

		SwitchToState( _stateToStart );
	}

	public override void OnFinishMod()
	{
		base.OnFinishMod();

		Debug.Log("FtueModDailyPresent - FINISHING Module");
	}

	public override void ForceComplete()
	{
		_stateCurrent = eState.DONE;
		SaveProgress( true );
	}

	public override void UpdateShouldStart()
	{
		if (_pModFinished)										return;

		if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM)	{	return;	}
		if ( ScreenHelper._pHudOnTop == false )				{	return;	}
		if ( GameData._pInstance 		== null )			{	return;	}

		if( GameData._pInstance._pUsePlayerLevelFeature )
		{
			if( !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_24HourChest )					{	return; }
		}
		else
		{
			// Offset by one: with _timedChestLevelStartNom at 4, the check passes once index 3 or
			// higher has been seen.
			if( ControllerLevel._pHighestMonsterIndexSeen < GameData._pInstance._timedChestLevelStartNom - 1 )	{   return;     }
		}
		// Never reset, so the five seconds can be gathered over separate visits to the room;
		// leaving the room or covering the HUD only pauses it.
		_timeSinceNomLevel += Time.deltaTime;
	}

	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log("FtueModDailyPresent - Saving Progress");

		PlayerPrefsFacade._pInstance.SetInt( PREFS_KEY_MOD_STATE, (int)_stateCurrent );
		
		if (savePrefs)
			PlayerPrefsFacade._pInstance.Save();
	}

	protected override void LoadProgress()
	{
		Debug.Log("FtueModDailyPresent - Loading Progress");

		if( PlayerPrefsFacade._pInstance.HasKey( PREFS_KEY_MOD_STATE ) )
		{
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt( PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK );
			// Any saved value other than DONE, including SET_PERMISSION, maps back to BOOT_CHECK,
			// so the permission step runs again; only DONE also sets _stateCurrent, making
			// _pModFinished true right after load.
			if( _stateToStart != eState.DONE )
			{   _stateToStart = eState.BOOT_CHECK;   }
			if( _stateToStart == eState.DONE )
			{
				_stateCurrent = _stateToStart;
			}

			Debug.Log("FtueModDailyPresent - Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
            _stateToStart = eState.BOOT_CHECK;

			Debug.Log("FtueModDailyPresent - No Progress Found" );
		}
	}

	protected override void DeleteProgress()
	{
		Debug.Log("FtueModDailyPresent - Deleting Progress");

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
            // SET_PERMISSION lasts one Update: its entry step already granted the permission, so
            // the next frame finishes the module.
            case eState.SET_PERMISSION:
                SwitchToState( eState.DONE );
                break;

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
			case eState.BOOT_CHECK:
                {   break;  }
		}
		_stateCurrent = nextState;
		_stateTimer = 0.0f;

		Debug.Log("FtueModDailyPresent - Changed To State: " + _stateCurrent.ToString() );

		switch( _stateCurrent )
		{
            case eState.BOOT_CHECK:
				// The flag makes Update call UpdateContinueWhenPoss, which waits for the HUD to be
				// on top.
				_continueWhenPoss = true;
            break;

            case eState.SET_PERMISSION:
                {   GameFeaturePermissions.SetPermission( eFeature.DAILY_PRESENT, true );
                    break;
                }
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
                    SwitchToState(eState.SET_PERMISSION ); break;
                }
        }
	}
}
