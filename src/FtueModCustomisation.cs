/*
 * Tutorial module that grants the customisation feature permission once the player has had a hat
 * unlocked for three seconds of time counted in the room with the HUD on top. UpdateShouldStart
 * adds each frame's Time.deltaTime to a timer, and _pShouldStart checks that timer. OnStartMod
 * then sets the permission and switches straight to DONE. The state is stored as an int under a
 * prefs key, so a saved DONE keeps the module finished on later launches. SwitchToState also holds
 * a shop-button prompt state, reached from BOOT_CHECK through UpdateContinueWhenPoss once the HUD
 * is on top.
 */
using UnityEngine;

public class FtueModCustomisation : FtueModBase
{
	// MEMBER VARS

	private const string DEBUG_LOG_PREFIX = "FtueModCustomisation - ";
	private const string PREFS_KEY_MOD_STATE = "FMC";

	/// <summary>
	/// Seconds of counted time, summed by UpdateShouldStart, that must pass after a hat unlock
	/// before _pShouldStart allows a start; at 60 fps that is about 180 counted frames.
	/// </summary>
	private const float TIME_AFTER_NEW_HAT_TO_SHOW_FTUE = 3;

	private enum eState
	{   BOOT_CHECK,
		SHOW_BUTTON,
		DONE,
	}
	private float				_stateTimer;
	private eState 				_stateCurrent;
	private eState				_stateToStart;
	private bool				_continueWhenPoss;
	/// <summary>
	/// Never reset in this class, so counted time carries across visits to the room; it is not
	/// saved, so it begins at zero on each launch.
	/// </summary>
	private float				_timeSinceNewHat;

    //
    // CONTRUCTORS
    //

    public FtueModCustomisation()
    {
	}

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

			// Only the counted time is checked here; the hat-unlock condition is enforced by
			// UpdateShouldStart, which does not count until a hat is unlocked.
			if( _timeSinceNewHat < TIME_AFTER_NEW_HAT_TO_SHOW_FTUE ) {   return false; }

			return true;
		}
	}

	//
	// METHODS
	// 

	public override void OnStartMod()
	{
		base.OnStartMod();

		Debug.Log("FtueModCustomisation - STARTING Module");

        // Granting the permission is the module's whole effect; SwitchToState(DONE) then saves and
        // flushes, so _pShouldStart stays false afterwards.
        GameFeaturePermissions.SetPermission(eFeature.CUSTOMISATION, true);
        // All Done!!!
        SwitchToState(eState.DONE);

    }
    public override void OnFinishMod()
	{
		base.OnFinishMod();

		Debug.Log("FtueModCustomisation - FINISHING Module");
	}

	public override void ForceComplete()
	{
		// Sets DONE directly instead of through SwitchToState, so no exit step for the current
		// state runs; it only stores the finished state and flushes prefs.
		_stateCurrent = eState.DONE;
		SaveProgress( true );
	}

	public override void UpdateShouldStart()
	{
		if (_pModFinished)										return;

		if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM)	{	return;	}
		if ( ScreenHelper._pHudOnTop == false )				{	return;	}
		if ( GameData._pInstance 		== null )			{	return;	}
		if ( OmNomController._pInstance 		== null )   {   return; }

		// Counting starts only after a hat is unlocked, and the earlier returns pause it while
		// outside the room or while the HUD is covered.
		if (!OmNomController._pInstance.IsAnyHatUnlocked()) { return; }

        _timeSinceNewHat += Time.deltaTime;
	}

	public override void SaveProgress( bool savePrefs = false )
	{
		Debug.Log("FtueModCustomisation - Saving Progress");

		// SetInt alone changes prefs in memory; they are written out only when savePrefs is true.
		PlayerPrefsFacade._pInstance.SetInt( PREFS_KEY_MOD_STATE, (int)_stateCurrent );
		
		if (savePrefs)
			PlayerPrefsFacade._pInstance.Save();
	}

	protected override void LoadProgress()
	{
		Debug.Log("FtueModCustomisation - Loading Progress");

		if( PlayerPrefsFacade._pInstance.HasKey( PREFS_KEY_MOD_STATE ) )
		{
			// Only a saved DONE is applied to _stateCurrent, which makes _pModFinished true right
			// after load; _stateToStart is then set to BOOT_CHECK whatever was saved.
			_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt( PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK );
			if( _stateToStart == eState.DONE )
			{
				_stateCurrent = _stateToStart;
			}

			_stateToStart = eState.BOOT_CHECK;

			Debug.Log("FtueModCustomisation - Progress Found: " + _stateToStart.ToString() );
		}
		else
		{
            _stateToStart = eState.BOOT_CHECK;

			Debug.Log("FtueModCustomisation - No Progress Found" );
		}
	}

	protected override void DeleteProgress()
	{
		Debug.Log("FtueModCustomisation - Deleting Progress");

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
		// Exit step for the old state must run before _stateCurrent changes: leaving SHOW_BUTTON
		// hides the target, click and message overlays and detaches the shop-button handler.
		switch( _stateCurrent )
		{
			case eState.SHOW_BUTTON:
				ScreenLayerFtue2.TargetHide();
				ScreenLayerFtue2.ClickHide();
				ScreenLayerFtue2.MessageHide();

				ScreenInRoom._OnShopButtonPressed -= OnShopPressed;
			break;
		}

		_stateCurrent = nextState;
		_stateTimer = 0.0f;

		Debug.Log("FtueModCustomisation - Changed To State: " + _stateCurrent.ToString() );

		switch( _stateCurrent )
		{
            case eState.BOOT_CHECK:
				// BOOT_CHECK does no work itself; the flag makes Update call
				// UpdateContinueWhenPoss, which waits for the HUD to be on top before moving on.
				_continueWhenPoss = true;
            break;
			
			case eState.SHOW_BUTTON:
            {
				Debug.Log( "PXWD FtueModCustomisation : SHOW_BUTTON" );
                // Ensure the button is visible
                GameFeaturePermissions.SetPermission(eFeature.SHOP_OPEN, true );
                RectTransform buttonShopScreenSel = LookUpHook( ControllerFtue.eScreenHook.SHOP_BUTTON );
                if( buttonShopScreenSel != null )
                {   ScreenLayerFtue2.TargetCentreAndShow( buttonShopScreenSel, false );
                    ScreenLayerFtue2.ClickCentreAndShow( buttonShopScreenSel, true, 180f );
				}

                ControllerFtue._pInstance.DisplayFtueMessage( ControllerFtue.eMessageInstance.SHOW_SHOP_BUTTON );

                // Attached here and detached in the SHOW_BUTTON exit step above, so the handler is
                // only live while the prompt is shown.
                ScreenInRoom._OnShopButtonPressed += OnShopPressed;
			}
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
		// until then, and a single transition follows.
		_continueWhenPoss = false;

		switch( _stateCurrent )
		{
			case eState.BOOT_CHECK:
            {
                SwitchToState( eState.SHOW_BUTTON );
                break;
            }
        }
	}

    private void OnShopPressed()
    {
    }

    private void OnNomPurchased( int nom )
    {
    }

    private void OnShopClosed()
    {
    }

    private void OnMsgClose()
    {
    }
}
