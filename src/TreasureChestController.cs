using System;
using System.Collections.Generic;
using GameDefines;
using UnityEngine;

/// <summary>
/// Sends a floating chest over the field every so often. Tapping it opens the chest screen for its
/// reward (coins, gems, dust or crates); the reward the screen grants is paid through
/// GameBoard.OnTreasureChestOpened, and the chest flies off once the screen closes. A chest left
/// alone flies off by itself after a while.
/// </summary>
public class TreasureChestController : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "TreasureChestController - ";

	private const string PREFAB_CHEST = "TreasureChest";

	private const float TIME_BETWEEN_CHESTS_MIN = 60.0f;
	private const float TIME_BETWEEN_CHESTS_MAX = 120.0f;
	private const float TIME_FIRST_CHEST = 30.0f;

	/// <summary>
	/// Seconds a chest hovers before flying off untouched.
	/// </summary>
	private const float TIME_CHEST_HOVERS = 30.0f;

	private readonly Vector3 POS_CHEST_ENTRY = new Vector3(-8.0f, 4.0f, 2.0f);
	private const float HOVER_HEIGHT = 1.5f;
	private const float HOVER_HALF_WIDTH = 2.0f;
	private const float HOVER_DEPTH_MIN = 0.5f;
	private const float HOVER_DEPTH_MAX = 2.0f;

	// Chance weights of the rewards; crates only while a merge slot is free, dust only once the
	// nursery (where dust is spent) is open.
	private const float WEIGHT_COINS = 50.0f;
	private const float WEIGHT_GEMS = 15.0f;
	private const float WEIGHT_DUST = 15.0f;
	private const float WEIGHT_CRATES = 20.0f;

	private static TreasureChestController _instance;
	private static ActorLogicChest _chest;
	private static eChestRewards _reward = eChestRewards.COINS;
	private static bool _rewardPending;

	/// <summary>
	/// The chest screen grants the reward: large or not, how it was paid for.
	/// </summary>
	public static Action<bool, eEventReasonNomCreate, eEventCurrencyType> _OnGiveReward;

	/// <summary>
	/// The chest screen has closed.
	/// </summary>
	public static Action _OnScreenClosed;

	private float _timerNextChest;

	/// <summary>
	/// The chest on the field (arriving, hovering or opened), null when there is none.
	/// </summary>
	public static ActorLogicChest _activeChest
	{
		get
		{
			if (_chest != null && (_chest._pIsInUse == false || _chest._pState == ActorLogicChest.eState.LEAVING))
			{
				_chest = null;
			}
			return _chest;
		}
	}

	/// <summary>
	/// The reward of the current (or last) chest.
	/// </summary>
	public static eChestRewards _currentReward
	{
		get { return _reward; }
	}

	public static bool _pExists
	{
		get { return _instance != null; }
	}

	/// <summary>
	/// A chest hovers and can be tapped.
	/// </summary>
	public static bool _pChestActive
	{
		get { return _activeChest != null && _activeChest._pIsTappable; }
	}

	/// <summary>
	/// Chests can come now: there is a controller and the chest feature is open.
	/// </summary>
	public static bool _pCouldSpawn
	{
		get { return _instance != null && GameFeaturePermissions.CheckPermission(eFeature.FLOATING_CHEST); }
	}

	/// <summary>
	/// The tutorial's chest: it comes at once, brings coins and stays until tapped.
	/// </summary>
	public static void SpawnChestForFtue()
	{
		if (_instance == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no controller for the tutorial's chest");
			return;
		}

		if (_activeChest != null)
		{
			return;
		}

		_instance.SpawnChest(eChestRewards.COINS, 0.0f);
	}

	/// <summary>
	/// Opens the hovering chest as a tap would (the hero's reminder bubble does this).
	/// </summary>
	public static void TriggerClickArtificially()
	{
		if (_activeChest != null)
		{
			_activeChest.OnTapped();
		}
	}

	/// <summary>
	/// Called by the chest when it is tapped: shows the chest screen for its reward.
	/// </summary>
	public static void OnChestTapped(ActorLogicChest chest)
	{
		if (chest != _chest)
		{
			return;
		}

		Debug.Log(DEBUG_LOG_PREFIX + "chest opened, reward " + _reward);

		ScreenBase screen = null;
		if (Screen_Chest._pInstance != null)
		{
			screen = Screen_Chest._pInstance;
		}
		else if (Screen_ChestNothingFree._pInstance != null)
		{
			screen = Screen_ChestNothingFree._pInstance;
		}

		if (screen != null && Facades<ScreenFacade>.Instance != null)
		{
			Facades<ScreenFacade>.Instance.ShowPopupOverlay(screen);
			return;
		}

		// No chest screen to choose from: the small reward is given straight away, announced as the
		// screen would.
		if (_OnScreenClosed != null)
		{
			_OnScreenClosed();
		}
		if (_OnGiveReward != null)
		{
			_OnGiveReward(false, eEventReasonNomCreate.FREE, eEventCurrencyType.FREE);
		}
	}

	/// <summary>
	/// Called by the chest when it has flown off.
	/// </summary>
	public static void OnChestLeft(ActorLogicChest chest)
	{
		if (chest == _chest)
		{
			_chest = null;
		}

		if (_instance != null)
		{
			_instance.ResetTimer(false);
		}
	}

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "a second controller is ignored");
			return;
		}

		_instance = this;
		_OnGiveReward += OnGiveRewardHandler;
		_OnScreenClosed += OnScreenClosedHandler;

		ResetTimer(true);
	}

	private void OnDestroy()
	{
		if (_instance != this)
		{
			return;
		}

		_OnGiveReward -= OnGiveRewardHandler;
		_OnScreenClosed -= OnScreenClosedHandler;

		_instance = null;
		_chest = null;
	}

	private void Update()
	{
		if (_activeChest != null)
		{
			return;
		}

		// The tutorial brings the first chest itself.
		if (_pCouldSpawn == false || ControllerFtue._pFtueActive || ControllerBoss._pIsBossActive)
		{
			return;
		}

		if (ScreenHelper._pHudOnTop == false)
		{
			return;
		}

		_timerNextChest -= Time.deltaTime;
		if (_timerNextChest > 0.0f)
		{
			return;
		}

		SpawnChest(PickReward(), TIME_CHEST_HOVERS);
	}

	private void ResetTimer(bool first)
	{
		_timerNextChest = first ? TIME_FIRST_CHEST : UnityEngine.Random.Range(TIME_BETWEEN_CHESTS_MIN, TIME_BETWEEN_CHESTS_MAX);
	}

	private void SpawnChest(eChestRewards reward, float lifetime)
	{
		ActorLogicChest chest = DorreVo.ActorDataBase.CreateActor(PREFAB_CHEST, POS_CHEST_ENTRY) as ActorLogicChest;
		if (chest == null)
		{
			Debug.LogError(DEBUG_LOG_PREFIX + "could not make a chest");
			return;
		}

		chest.transform.SetParent(transform, true);

		_chest = chest;
		_reward = reward;
		_rewardPending = true;

		// The wait for the next chest starts over: it counts down again once this one has flown off.
		ResetTimer(false);

		Vector3 hover = new Vector3(
			UnityEngine.Random.Range(-HOVER_HALF_WIDTH, HOVER_HALF_WIDTH),
			HOVER_HEIGHT,
			UnityEngine.Random.Range(HOVER_DEPTH_MIN, HOVER_DEPTH_MAX));

		chest.Arrive(hover, lifetime);

		Debug.Log(DEBUG_LOG_PREFIX + "chest on its way, reward " + reward);
	}

	private static eChestRewards PickReward()
	{
		List<eChestRewards> rewards = new List<eChestRewards>() { eChestRewards.COINS, eChestRewards.GEMS };
		List<float> weights = new List<float>() { WEIGHT_COINS, WEIGHT_GEMS };

		if (GameFeaturePermissions.CheckPermission(eFeature.NURSERY))
		{
			rewards.Add(eChestRewards.DUST);
			weights.Add(WEIGHT_DUST);
		}

		if (MergeManager._pInstance != null && MergeManager._pInstance.IsThereFreeMergeSlot())
		{
			rewards.Add(eChestRewards.CRATES);
			weights.Add(WEIGHT_CRATES);
		}

		float total = 0.0f;
		for (int i = 0; i < weights.Count; i++)
		{
			total += weights[i];
		}

		float roll = UnityEngine.Random.Range(0.0f, total);
		for (int i = 0; i < rewards.Count; i++)
		{
			if (roll < weights[i])
			{
				return rewards[i];
			}
			roll -= weights[i];
		}

		return eChestRewards.COINS;
	}

	/// <summary>
	/// Pays the current chest's reward, once.
	/// </summary>
	private static void GiveReward(bool large, eEventReasonNomCreate reason, eEventCurrencyType currency)
	{
		if (_rewardPending == false)
		{
			return;
		}
		_rewardPending = false;

		if (GameBoard._pInstance != null)
		{
			GameBoard._pInstance.OnTreasureChestOpened(_reward, large, reason, currency);
		}
	}

	private static void CloseChest()
	{
		if (_chest != null)
		{
			_chest.Leave();
		}
	}

	private void OnGiveRewardHandler(bool large, eEventReasonNomCreate reason, eEventCurrencyType currency)
	{
		GiveReward(large, reason, currency);
		CloseChest();
	}

	private void OnScreenClosedHandler()
	{
		CloseChest();
	}
}
