using UnityEngine;

/// <summary>
/// Tutorial step of the hatchery: from the room the nursery button leads to the hatchery (ScreenInRoom sends it there
/// during this stage), where the player crafts an egg with their dust, hatches it for free, sends the newborn to the
/// nursery and goes there. ScreenHatchery lets through only the button of the current state.
/// </summary>
public class FtueModHatchery : FtueModBase
{
	private const string DEBUG_LOG_PREFIX = "FtueModHatchery - ";
	/// <summary>
	/// Saved eState int, so members keep their order.
	/// </summary>
	private const string PREFS_KEY_MOD_STATE = "FMH";

	private enum eState
	{
		BOOT_CHECK,
		HIGHLIGHT_NURSERY_BUTTON,
		CRAFT_EGG,
		HATCH_EGG,
		SEND_TO_NURSERY,
		GO_TO_NURSERY,
		DONE,
	}

	private eState _stateCurrent;
	private eState _stateToStart;
	private bool _continueWhenPoss;
	/// <summary>
	/// The hook the current state points at, while its element is not shown yet.
	/// </summary>
	private ControllerFtue.eScreenHook? _hookToShow;

	//
	// ACCESSORS
	//

	/// <summary>
	/// Done once it points at the hatchery's nursery button: the nursery step then starts before the player goes there,
	/// and its own way begins (its message in the nursery, then back to the forest).
	/// </summary>
	public override bool _pModFinished
	{
		get { return _stateCurrent >= eState.GO_TO_NURSERY; }
	}

	public override bool _pShouldStart
	{
		get
		{
			if (_stateCurrent == eState.DONE)															{ return false; }
			if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.IN_ROOM)			{ return false; }
			if (!ScreenHelper._pHudOnTop)																{ return false; }
			// The way to the hatchery is the nursery button, which the dust step unlocks.
			return GameFeaturePermissions.CheckPermission(eFeature.NURSERY);
		}
	}

	public bool _pCanCraft
	{
		get { return _stateCurrent == eState.CRAFT_EGG; }
	}

	public bool _pCanHatch
	{
		get { return _stateCurrent == eState.HATCH_EGG; }
	}

	public bool _pCanSendToNursery
	{
		get { return _stateCurrent == eState.SEND_TO_NURSERY; }
	}

	public bool _pCanGoToNursery
	{
		get { return _stateCurrent == eState.GO_TO_NURSERY; }
	}

	//
	// METHODS
	//

	public override void OnStartMod()
	{
		base.OnStartMod();

		Debug.Log(DEBUG_LOG_PREFIX + "STARTING Module");

		// The first egg is crafted with dust: make sure there is enough for one.
		if (ControllerCurrency._pDusts < (ulong)GameData._pInstance._pDustCostEggStandard)
		{
			ControllerCurrency.DustsAdd(((ulong)GameData._pInstance._pDustCostEggStandard) - ControllerCurrency._pDusts, eEventReasonCurrencySoftGain.FTUE_REQUIREMENT, eEventCurrencyType.DUST);
		}

		SwitchToState(_stateToStart);
	}

	public override void OnFinishMod()
	{
		base.OnFinishMod();

		Debug.Log(DEBUG_LOG_PREFIX + "FINISHING Module");
	}

	public override void ForceComplete()
	{
		SwitchToState(eState.DONE);
	}

	public override void SaveProgress(bool savePrefs = false)
	{
		PlayerPrefsFacade._pInstance.SetInt(PREFS_KEY_MOD_STATE, (int)_stateCurrent);

		if (savePrefs)
			PlayerPrefsFacade._pInstance.Save();
	}

	protected override void LoadProgress()
	{
		_stateToStart = (eState)PlayerPrefsFacade._pInstance.GetInt(PREFS_KEY_MOD_STATE, (int)eState.BOOT_CHECK);

		// The crafted egg stays in its nest across a restart and the hatchery is free to use from then on, so a step
		// stopped after crafting counts as done; one stopped before starts over.
		_stateToStart = _stateToStart >= eState.HATCH_EGG ? eState.DONE : eState.BOOT_CHECK;
		if (_stateToStart == eState.DONE)
		{
			_stateCurrent = _stateToStart;
		}

		Debug.Log(DEBUG_LOG_PREFIX + "Progress: " + _stateToStart);
	}

	protected override void DeleteProgress()
	{
		PlayerPrefsFacade._pInstance.DeleteKey(PREFS_KEY_MOD_STATE);
	}

	public override void Update()
	{
		if (!_active)
			return;

		if (_continueWhenPoss && ScreenHelper._pHudOnTop)
		{
			_continueWhenPoss = false;
			SwitchToState(eState.HIGHLIGHT_NURSERY_BUTTON);
		}

		base.Update();

		// A state's element may show only after the state begins (the HUD's button, the hatchery's panels after their fades).
		if (_hookToShow.HasValue)
		{
			Highlight(_hookToShow.Value);
		}

		// The hatchery screen shows once the location change is through.
		if (_stateCurrent == eState.HIGHLIGHT_NURSERY_BUTTON
			&& ControllerLocation._pLocationCurrent == ControllerLocation.eLocation.HATCHERY
			&& ScreenHatchery._pInstance != null && ScreenHatchery._pInstance._pIsShowing)
		{
			SwitchToState(eState.CRAFT_EGG);
		}
	}

	private void SwitchToState(eState nextState)
	{
		// Exit: the state's highlight, message and button handler go with it.
		if (_stateCurrent != eState.BOOT_CHECK)
		{
			ScreenLayerFtue2.TargetHide();
			ScreenLayerFtue2.ClickHide();
			ScreenLayerFtue2.MessageHide();
		}
		_hookToShow = null;
		ScreenHatchery._OnBtnCreateEggPressed -= OnEggCrafted;
		ScreenHatchery._OnBtnHatchEggPressed -= OnEggHatched;
		ScreenHatchery._OnBtnSendEggPressed -= OnEggSent;
		ScreenHatchery._OnBtnGoToNursery -= OnGoneToNursery;

		_stateCurrent = nextState;

		Debug.Log(DEBUG_LOG_PREFIX + "Changed To State: " + _stateCurrent);

		// Enter
		switch (_stateCurrent)
		{
			case eState.BOOT_CHECK:
				_continueWhenPoss = true;
				break;

			case eState.HIGHLIGHT_NURSERY_BUTTON:
				Highlight(ControllerFtue.eScreenHook.NURSERY);
				break;

			case eState.CRAFT_EGG:
				Highlight(ControllerFtue.eScreenHook.HATCHERY_CRAFT_EGG);
				ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.HATCHERY_CRAFT_EGG);
				ScreenHatchery._OnBtnCreateEggPressed += OnEggCrafted;
				break;

			case eState.HATCH_EGG:
				Highlight(ControllerFtue.eScreenHook.HATCHERY_HATCH_EGG);
				ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.HATCHERY_HATCH_EGG);
				ScreenHatchery._OnBtnHatchEggPressed += OnEggHatched;
				break;

			case eState.SEND_TO_NURSERY:
				Highlight(ControllerFtue.eScreenHook.HATCHERY_SEND_TO_NURSERY);
				ControllerFtue._pInstance.DisplayFtueMessage(ControllerFtue.eMessageInstance.HATCHERY_SEND_TO_NURSERY);
				ScreenHatchery._OnBtnSendEggPressed += OnEggSent;
				break;

			case eState.GO_TO_NURSERY:
				Highlight(ControllerFtue.eScreenHook.HATCHERY_GO_TO_NURSERY);
				ScreenHatchery._OnBtnGoToNursery += OnGoneToNursery;
				break;
		}

		SaveProgress(true);
	}

	/// <summary>
	/// Points at the hook's element, or, while it is not shown, looks for it again each frame (without a warning each time).
	/// </summary>
	private void Highlight(ControllerFtue.eScreenHook hook)
	{
		RectTransform element = LookUpHook(hook, false);
		_hookToShow = element == null ? hook : (ControllerFtue.eScreenHook?)null;
		if (element != null)
		{
			ScreenLayerFtue2.TargetCentreAndShow(element, false);
			ScreenLayerFtue2.ClickCentreAndShow(element, false, 0f);
		}
	}

	private void OnEggCrafted()
	{
		SwitchToState(eState.HATCH_EGG);
	}

	private void OnEggHatched()
	{
		SwitchToState(eState.SEND_TO_NURSERY);
	}

	private void OnEggSent()
	{
		SwitchToState(eState.GO_TO_NURSERY);
	}

	private void OnGoneToNursery()
	{
		SwitchToState(eState.DONE);
	}
}
