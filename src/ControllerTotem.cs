using System;
using GameDefines;
using UnityEngine;

/// <summary>
/// The gold statue (totem) on the field. It shows once the player has come far enough to be
/// offered it; bought (the gold statue bundle), it fills with gold over time, a level every while
/// up to its fourth, and a tap on it pays the gold it holds and empties it.
/// </summary>
public class ControllerTotem : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ControllerTotem - ";

	private const string PREFS_KEY_TOTEM_ACTIVE = "CTA";
	private const string PREFS_KEY_TOTEM_EMPTIED = "CTE";

	/// <summary>
	/// The creature level (0-based) from which the totem stands on the field.
	/// </summary>
	private const int NOM_LEVEL_TO_SHOW_TOTEM = 4;

	/// <summary>
	/// Minutes for the totem to fill by one level.
	/// </summary>
	private const double MINUTES_PER_TOTEM_LEVEL = 30.0;

	/// <summary>
	/// Minutes of the field's earnings one level of gold is worth; an empty totem pays nothing.
	/// </summary>
	private const double EARNING_MINUTES_PER_LEVEL = 10.0;

	private static ControllerTotem _instance;

	private Totem[] _totems = new Totem[0];
	private eTotemState _state = eTotemState.RESET;
	private bool _unlockShown;

	/// <summary>
	/// The totem has been bought (it pays gold when tapped); kept in the saved data.
	/// </summary>
	public static bool _pTotemActive
	{
		get { return PlayerPrefs.GetInt(PREFS_KEY_TOTEM_ACTIVE, 0) == 1; }
		set
		{
			bool was = _pTotemActive;

			PlayerPrefs.SetInt(PREFS_KEY_TOTEM_ACTIVE, value ? 1 : 0);

			// Filling starts when it is bought.
			if (value && was == false)
			{
				SaveEmptiedNow();
			}
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The totem stands on the field (bought, or offered once the player has come far enough).
	/// </summary>
	public static bool _pIsTotemAvailable
	{
		get
		{
			if (_instance == null)
			{
				return false;
			}

			return _pTotemActive || ControllerLevel._pHighestMonsterIndexSeen >= NOM_LEVEL_TO_SHOW_TOTEM;
		}
	}

	public static eTotemState _pState
	{
		get { return _instance != null ? _instance._state : eTotemState.RESET; }
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}

		Totem._OnInteract += OnTotemInteract;
	}

	private void Start()
	{
		_totems = FindObjectsOfType<Totem>();
		_unlockShown = false;
		_state = eTotemState.RESET;
		UpdateState();
	}

	private void OnDestroy()
	{
		Totem._OnInteract -= OnTotemInteract;

		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		UpdateState();
	}

	/// <summary>
	/// The totems show whether they are bought, and the gold level reached since last emptied.
	/// </summary>
	private void UpdateState()
	{
		bool active = _pTotemActive;

		if (active != _unlockShown)
		{
			_unlockShown = active;
			for (int i = 0; i < _totems.Length; i++)
			{
				if (_totems[i] != null)
				{
					_totems[i].Unlock(active);
				}
			}
		}

		eTotemState state = active ? ComputeFilledState() : eTotemState.RESET;
		if (state != _state)
		{
			_state = state;
			for (int i = 0; i < _totems.Length; i++)
			{
				if (_totems[i] != null)
				{
					_totems[i].SetState(state);
				}
			}
		}
	}

	private static eTotemState ComputeFilledState()
	{
		double minutes = (PrinoLix.InternetTime._pFallbackNow - LoadEmptied()).TotalMinutes;
		int level = (int)Math.Floor(Math.Max(minutes, 0.0) / MINUTES_PER_TOTEM_LEVEL);
		return (eTotemState)Mathf.Clamp(level, (int)eTotemState.RESET, (int)eTotemState.NUM_STATES - 1);
	}

	/// <summary>
	/// A tap on a totem: a bought one pays its gold and empties.
	/// </summary>
	private void OnTotemInteract()
	{
		if (_pTotemActive == false)
		{
			Debug.Log(DEBUG_LOG_PREFIX + "tapped, not bought");
			return;
		}

		if (_state == eTotemState.RESET)
		{
			return;
		}

		double gold = 0.0;
		if (ControllerEarningsPerSecond._pInstance != null)
		{
			gold = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes((int)_state * EARNING_MINUTES_PER_LEVEL, true);
		}

		Debug.Log(DEBUG_LOG_PREFIX + "tapped at " + _state + ", gold " + gold);

		if (gold > 0.0)
		{
			ControllerCurrency.CoinsAdd(gold, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
		}

		SaveEmptiedNow();
		PlayerPrefs.Save();

		// The totems' coins (Totem.OnMouseDown) still reflect the level just paid; they empty on
		// the next update.
	}

	private static void SaveEmptiedNow()
	{
		PlayerPrefs.SetString(PREFS_KEY_TOTEM_EMPTIED, PrinoLix.InternetTime._pFallbackNow.Ticks.ToString());
	}

	private static DateTime LoadEmptied()
	{
		long ticks;
		if (long.TryParse(PlayerPrefs.GetString(PREFS_KEY_TOTEM_EMPTIED, string.Empty), out ticks))
		{
			return new DateTime(ticks);
		}

		// Bought before any date was kept: fills from now.
		SaveEmptiedNow();
		return PrinoLix.InternetTime._pFallbackNow;
	}
}
