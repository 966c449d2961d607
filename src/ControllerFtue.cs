using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The tutorial (FTUE). Its steps are the FtueModBase components under this object, run one at a time in the order of
/// their stage: the next unfinished step starts once its conditions hold, and the one after it waits until it has
/// finished. While a step runs, _pFtueActive holds and _pFtueStage names it, which the screens and controllers use to
/// hold back popups, spells and buttons. Each step saves its own progress, so a restart resumes where it stopped.
/// </summary>
public class ControllerFtue : MonoBehaviour
{
	/// <summary>
	/// The tutorial's stages, in the order their steps run.
	/// </summary>
	public enum eFtueStage
	{
		NONE = -1,
		SHOP,
		SHOP_PREMIUM,
		TIMED_GIFT,
		FLOATING_CHEST,
		CUSTOMISATION,
		DUST,
		HATCHERY,
		NURSERY,
		NATURES_GIFT,
		// Stages the screens still know of, with no step in this version.
		GIFT_AD_BAR,
		GOLDEN_FRUIT,
		UPGRADES,
		ACHIS_GOALS,
		LEADERBOARD,
		TOTEM,
	}

	/// <summary>
	/// A UI element the steps point at.
	/// </summary>
	public enum eScreenHook
	{
		SHOP_BUTTON,
		SHOP_CLOSE,
		QUICK_BUY_BUTTON,
		PREMIUM_BASKET,
		FREE_BUNDLE,
		PREMIUM_CLOSE,
		CENTER_PLAY_AREA,
		DUST,
		NURSERY,
		FOREST_FROM_NURSERY,
		NATURES_GIFT,
		GIFT_1,
		GIFT_2,
		GIFT_3,
		HATCHERY_CRAFT_EGG,
		HATCHERY_HATCH_EGG,
		HATCHERY_SEND_TO_NURSERY,
		HATCHERY_GO_TO_NURSERY,
	}

	/// <summary>
	/// A message the steps show; its text is the localised "FTUE_" + its name.
	/// </summary>
	public enum eMessageInstance
	{
		SHOW_SHOP_BUTTON,
		SPENDING_ADVICE,
		PREMIUM_SHOP,
		FLOATING_CHEST_ARRIVE,
		FLOATING_CHEST_ADVICE,
		DUST_SHOW,
		HATCHERY_CRAFT_EGG,
		HATCHERY_HATCH_EGG,
		HATCHERY_SEND_TO_NURSERY,
		NURSERY_FULL,
		NATURES_GIFT_SHOW,
		NATURES_GIFT_ADVICE,
	}

	/// <summary>
	/// Where a hook's element is: the name (or path of names) of the active object. The screens come and go with
	/// their scenes, so the element is found when a step asks for it.
	/// </summary>
	[Serializable]
	public class ScreenHook
	{
		public eScreenHook _hook;
		public string _objectPath;
	}

	private const string DEBUG_LOG_PREFIX = "ControllerFtue - ";
	private const string MESSAGE_TEXT_KEY_PREFIX = "FTUE_";

	private static ControllerFtue _instance;

	[SerializeField] private ScreenHook[] _screenHooks = new ScreenHook[0];
	/// <summary>
	/// Whether steps end with their closing advice message.
	/// </summary>
	[SerializeField] private bool _showFinalNotes = true;
	/// <summary>
	/// The merge slot that gifts go to while a step runs; -1 leaves them a random free slot.
	/// </summary>
	[SerializeField] private int _slotIndexOverride = -1;

	private FtueModBase[] _mods = new FtueModBase[0];
	private FtueModBase _currentMod;
	private bool _hasInitialised;

	//
	// ACCESSORS
	//

	public static ControllerFtue _pInstance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Every step has loaded its saved progress.
	/// </summary>
	public static bool _pHasInitialised
	{
		get { return _instance != null && _instance._hasInitialised; }
	}

	public static bool _pFtueActive
	{
		get { return _instance != null && _instance._currentMod != null; }
	}

	/// <summary>
	/// The running step's stage; NONE while no step runs.
	/// </summary>
	public static eFtueStage _pFtueStage
	{
		get { return _pFtueActive ? _instance._currentMod._pStage : eFtueStage.NONE; }
	}

	public static bool _pShowFinalNotes
	{
		get { return _instance != null && _instance._showFinalNotes; }
	}

	public FtueModBase _pCurrentMod
	{
		get { return _currentMod; }
	}

	public int _pSlotIndexOverride
	{
		get { return _slotIndexOverride; }
	}

	/// <summary>
	/// A stage with no step (or no tutorial at all) has nothing to complete.
	/// </summary>
	public static bool HasStageCompleted(eFtueStage stage)
	{
		FtueModBase mod = _instance != null ? Array.Find(_instance._mods, m => m._pStage == stage) : null;
		return mod == null || mod._pModFinished;
	}

	//
	// METHODS
	//

	/// <summary>
	/// No step of this tutorial is about spells, so none may be bought or cast while a step runs.
	/// </summary>
	public bool AllowsSpellPurchase(ControllerSpells.eSpells spell)
	{
		return _currentMod == null;
	}

	public bool AllowsSpellUse(ControllerSpells.eSpells spell)
	{
		return _currentMod == null;
	}

	/// <summary>
	/// Shows the message on the tutorial layer; its close button raises ScreenLayerFtue2._OnMsgClose.
	/// </summary>
	public void DisplayFtueMessage(eMessageInstance message)
	{
		string text = LocalisationFacade.Instance.GetString(MESSAGE_TEXT_KEY_PREFIX + message);
		Debug.Log(DEBUG_LOG_PREFIX + "Message " + message + ": " + text);
		ScreenLayerFtue2.MessageShow(text);
	}

	/// <summary>
	/// The hook's element in the screens now shown, or null when it is not there.
	/// </summary>
	public RectTransform LookUpHook(eScreenHook hook, bool warnIfMissing = true)
	{
		ScreenHook screenHook = Array.Find(_screenHooks, h => h != null && h._hook == hook);
		GameObject element = screenHook != null && !string.IsNullOrEmpty(screenHook._objectPath) ? GameObject.Find(screenHook._objectPath) : null;
		if (element == null)
		{
			if (warnIfMissing)
				Debug.LogWarning(DEBUG_LOG_PREFIX + "No UI element shown for hook " + hook);
			return null;
		}
		return element.GetComponent<RectTransform>();
	}

	//
	// MONOBEHAVIOUR
	//

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "controller already exists, deleting this duplicate: " + gameObject.name);
			Destroy(gameObject);
			return;
		}

		// The tutorial goes on across the locations' scenes.
		DontDestroyOnLoad(gameObject);
		_instance = this;
	}

	private void Start()
	{
		// Stage order; steps of the same stage keep their scene order.
		_mods = GetComponentsInChildren<FtueModBase>(true).OrderBy(m => m._pStage).ToArray();
		foreach (FtueModBase mod in _mods)
		{
			mod.LoadSavedProgress();
		}
		_hasInitialised = true;

		Debug.Log(DEBUG_LOG_PREFIX + _mods.Length + " steps, " + _mods.Count(m => m._pModFinished) + " done");
		AddDebugMenu();
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		if (!_hasInitialised)
		{
			return;
		}

		if (_currentMod != null)
		{
			if (_currentMod._pModFinished)
			{
				FinishCurrentMod();
			}
			return;
		}

		FtueModBase next = Array.Find(_mods, m => !m._pModFinished);
		if (next == null)
		{
			return;
		}

		next.UpdateShouldStart();
		if (next._pShouldStart)
		{
			Debug.Log(DEBUG_LOG_PREFIX + "Starting stage " + next._pStage);
			_currentMod = next;
			next.OnStartMod();
			AnalyticsManager.OnFtueStageStarted(next._pStage);
		}
	}

	/// <summary>
	/// The step's finishing grants its last permissions; saving its progress then writes them to disk too.
	/// </summary>
	private void FinishCurrentMod()
	{
		FtueModBase mod = _currentMod;
		mod.OnFinishMod();
		_currentMod = null;
		mod.SaveProgress(true);

		Debug.Log(DEBUG_LOG_PREFIX + "Finished stage " + mod._pStage);
		AnalyticsManager.OnFtueStageComplete(mod._pStage);
	}

	//
	// DEBUG
	//

	private void AddDebugMenu()
	{
		MirevexDebugMenu debugMenu = new MirevexDebugMenu("FTUE");
		debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Complete current step", () =>
		{
			if (_currentMod != null)
			{
				_currentMod.ForceComplete();
				FinishCurrentMod();
			}
		}));
		debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Reset (replays on restart)", () =>
		{
			foreach (FtueModBase mod in _mods)
			{
				mod.DeleteSavedProgress();
			}
			GameFeaturePermissions.ResetPermissions();
		}));
		MirevexDebugMenuManager.RegisterRootDebugMenu(debugMenu);
	}
}
