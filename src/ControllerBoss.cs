using LitJson;
using UnityEngine;

/// <summary>
/// Every tenth level a boss comes through a portal. Once it has arrived the player has a limited
/// time to beat it: beaten, it pays a bonus and the level is won (ActorLogicEnemy._OnBossKilled
/// also unlocks a hat); not beaten in time, it leaves through the portal and ControllerWaves puts a
/// fruit wave before the next try. The portal's animation moments are timed here.
/// Designer values come from Resources/WaveData.
/// </summary>
public class ControllerBoss : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ControllerBoss - ";

	private const string DATA_FILE = "WaveData";
	private const string PREFAB_BOSS = "Boss";
	private const string PREFAB_PORTAL = "BossPortal";

	private const int LEVELS_PER_BOSS = 10;

	/// <summary>
	/// From the portal opening to the boss starting to come through it.
	/// </summary>
	private const float TIME_PORTAL_TO_SPAWN = 1.0f;

	/// <summary>
	/// From the portal starting to close to the boss going through it, and to the portal's end.
	/// </summary>
	private const float TIME_PORTAL_TO_DESPAWN = 0.5f;
	private const float TIME_PORTAL_TO_DISPOSE = 1.5f;

	private readonly Vector3 POS_PORTAL = new Vector3(0.0f, 0.0f, 2.0f);

	private enum eState
	{
		NONE,
		SUMMONING,
		FIGHTING,
		DEFEATED,
		ESCAPING,
	}

	private static ControllerBoss _instance;

	// Designer values (defaults used when the data file lacks them).
	private float _healthMultiplier = 12.0f;
	private float _timeLimit = 30.0f;
	private float _rewardMinutes = 2.0f;
	private string[] _bossNames = new string[] { "Boss" };
	private float _fruitHealthBase = 6.0f;
	private float _fruitHealthGrowth = 1.15f;

	private eState _state = eState.NONE;
	private float _timerState;
	private float _timeLeft;
	private string _bossName = string.Empty;
	private ActorLogicEnemy _boss;
	private BossPortal _portal;
	private bool _portalDespawnSent;

	public static ControllerBoss _pInstance
	{
		get { return _instance; }
	}

	/// <summary>
	/// The current level is a boss level.
	/// </summary>
	public static bool _pIsBossLevel
	{
		get { return IsBossLevelNumber(ControllerLevel._pLevelCurrent); }
	}

	/// <summary>
	/// A boss is on its way through the portal.
	/// </summary>
	public static bool _pIsBossSummoned
	{
		get { return _instance != null && _instance._state == eState.SUMMONING; }
	}

	/// <summary>
	/// A boss is coming or being fought.
	/// </summary>
	public static bool _pIsBossActive
	{
		get { return _instance != null && (_instance._state == eState.SUMMONING || _instance._state == eState.FIGHTING); }
	}

	/// <summary>
	/// The name of the current (or last) boss.
	/// </summary>
	public static string _pBossName
	{
		get { return _instance != null ? _instance._bossName : string.Empty; }
	}

	/// <summary>
	/// Time left to beat the boss, 1 when the fight starts and 0 when it is up.
	/// </summary>
	public static float _pBossTimerNormalised
	{
		get
		{
			if (_instance == null || _instance._timeLimit <= 0.0f)
			{
				return 0.0f;
			}
			if (_instance._state == eState.SUMMONING)
			{
				return 1.0f;
			}
			return Mathf.Clamp01(_instance._timeLeft / _instance._timeLimit);
		}
	}

	public static float _pBossHealthNormalised
	{
		get
		{
			if (_instance == null || _instance._boss == null)
			{
				return _instance != null && _instance._state == eState.SUMMONING ? 1.0f : 0.0f;
			}
			return _instance._boss._pHealthNormalised;
		}
	}

	/// <summary>
	/// Nothing boss-related is going on: a boss can be summoned.
	/// </summary>
	public bool _pIsIdle
	{
		get { return _state == eState.NONE; }
	}

	public bool IsBossLevel(int level)
	{
		return IsBossLevelNumber(level);
	}

	/// <summary>
	/// Which boss comes on the current level.
	/// </summary>
	public int FindBossTypeForLevel()
	{
		return FindBossTypeForLevel(ControllerLevel._pLevelCurrent);
	}

	/// <summary>
	/// Which boss comes on the level: the bosses take turns, one per set of ten levels.
	/// </summary>
	public int FindBossTypeForLevel(int level)
	{
		int set = Mathf.Max(1, (level + LEVELS_PER_BOSS - 1) / LEVELS_PER_BOSS);
		return (set - 1) % Mathf.Max(1, _bossNames.Length);
	}

	private static bool IsBossLevelNumber(int level)
	{
		return level > 0 && level % LEVELS_PER_BOSS == 0;
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}

		LoadData();

		ActorLogicEnemy._OnBossKilled += OnBossKilled;
	}

	private void OnDestroy()
	{
		ActorLogicEnemy._OnBossKilled -= OnBossKilled;

		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Opens the portal; the boss comes through it shortly after.
	/// </summary>
	public void SummonBoss()
	{
		if (_state != eState.NONE)
		{
			return;
		}

		int bossType = FindBossTypeForLevel();
		_bossName = _bossNames[bossType];
		_boss = null;
		_timeLeft = _timeLimit;
		_portalDespawnSent = false;

		SwitchToState(eState.SUMMONING);

		_portal = MakePortal();
		if (_portal != null)
		{
			_portal._OnSpawnStart += SpawnBoss;
			_portal._OnDeSpawnStart += OnPortalDeSpawnStart;
			_portal._OnDeSpawnEnd += OnPortalDeSpawnEnd;
			_portal.gameObject.SetActive(true);
		}

		Debug.Log(DEBUG_LOG_PREFIX + "summoning " + _bossName + " on level " + ControllerLevel._pLevelCurrent);
	}

	/// <summary>
	/// Ends any boss business at once, without reward (the level is being reset).
	/// </summary>
	public void CancelBoss()
	{
		if (_boss != null && _boss._pIsInUse)
		{
			_boss.Leave();
		}
		_boss = null;

		if (_portal != null)
		{
			_portal._OnSpawnStart -= SpawnBoss;
			_portal._OnDeSpawnStart -= OnPortalDeSpawnStart;
			_portal._OnDeSpawnEnd -= OnPortalDeSpawnEnd;
			Destroy(_portal.gameObject);
			_portal = null;
		}

		if (_state == eState.SUMMONING || _state == eState.FIGHTING)
		{
			SwitchToState(eState.NONE);
			ControllerEnviroMill.PlayMusicForCurrentTheme();
		}
		else
		{
			SwitchToState(eState.NONE);
		}
	}

	private void Update()
	{
		_timerState += Time.deltaTime;

		switch (_state)
		{
			case eState.SUMMONING:
			{
				// The portal's arrival animation calls for the boss at this moment.
				if (_boss == null && _timerState >= TIME_PORTAL_TO_SPAWN)
				{
					if (_portal != null)
					{
						_portal.OnStartSpawn();
					}
					else
					{
						SpawnBoss();
					}
				}

				// The fight starts once the boss has come through.
				if (_boss != null && (_boss._pMovementSystem == null || _boss._pMovementSystem._pMoveControllingMovement == false))
				{
					SwitchToState(eState.FIGHTING);
				}
				break;
			}

			case eState.FIGHTING:
			{
				if (_boss == null || _boss._pIsInUse == false)
				{
					// Gone without being killed (returned by someone else): nothing to fight.
					SwitchToState(eState.NONE);
					break;
				}

				_timeLeft -= Time.deltaTime;
				if (_timeLeft <= 0.0f)
				{
					_timeLeft = 0.0f;
					Debug.Log(DEBUG_LOG_PREFIX + _bossName + " was not beaten in time");

					// Out of reach from now on: it goes back through the portal as it closes.
					_boss.Leave();
					SwitchToState(eState.ESCAPING);
					ClosePortal();
				}
				break;
			}

			case eState.DEFEATED:
			case eState.ESCAPING:
			{
				UpdatePortalClosing();
				break;
			}
		}
	}

	/// <summary>
	/// The portal's closing animation: the boss goes through it (when escaping), then the portal
	/// disposes of itself.
	/// </summary>
	private void UpdatePortalClosing()
	{
		if (_portalDespawnSent == false && _timerState >= TIME_PORTAL_TO_DESPAWN)
		{
			_portalDespawnSent = true;
			if (_portal != null)
			{
				_portal.OnStartDeSpawn();
			}
			else
			{
				OnPortalDeSpawnStart();
			}
		}

		if (_timerState >= TIME_PORTAL_TO_DISPOSE)
		{
			if (_portal != null)
			{
				BossPortal portal = _portal;
				_portal = null;
				portal.OnDispose();
			}
			else
			{
				OnPortalDeSpawnEnd();
			}
		}
	}

	private void SpawnBoss()
	{
		if (_state != eState.SUMMONING || _boss != null)
		{
			return;
		}

		Vector3 pos = _portal != null ? _portal._pSpawnPos : POS_PORTAL;

		_boss = DorreVo.ActorDataBase.CreateActor(PREFAB_BOSS, pos) as ActorLogicEnemy;
		if (_boss == null)
		{
			Debug.LogError(DEBUG_LOG_PREFIX + "could not make the boss");
			CancelBoss();
			return;
		}

		if (ControllerWaves._pInstance != null)
		{
			_boss.transform.SetParent(ControllerWaves._pInstance.transform, true);
		}

		_boss.SetUpEnemy(ComputeBossHealth(), true, FindBossTypeForLevel());

		if (SquadController._pSquadEnemy != null)
		{
			SquadController._pSquadEnemy.AddMember(_boss);
		}

		ActorVisualEnemy visual = _boss.GetComponent<ActorVisualEnemy>();
		if (visual != null)
		{
			visual.StartSpawnProcedure();
		}
	}

	private void OnBossKilled(int attackerId)
	{
		if (_state != eState.FIGHTING && _state != eState.SUMMONING)
		{
			return;
		}

		Debug.Log(DEBUG_LOG_PREFIX + _bossName + " beaten");

		PayBonus();

		SwitchToState(eState.DEFEATED);
		ClosePortal();
	}

	private void ClosePortal()
	{
		_portalDespawnSent = false;

		if (_portal != null)
		{
			// Also brings back the level's music.
			_portal.StartDeSpawnProcedure();
		}
		else
		{
			ControllerEnviroMill.PlayMusicForCurrentTheme();
		}
	}

	/// <summary>
	/// The boss goes through the closing portal; an escaping boss has already been taken out of
	/// reach, so this only makes sure it has left.
	/// </summary>
	private void OnPortalDeSpawnStart()
	{
		if (_state == eState.ESCAPING && _boss != null && _boss._pIsInUse)
		{
			_boss.Leave();
		}
	}

	private void OnPortalDeSpawnEnd()
	{
		eState ended = _state;

		_boss = null;
		_portal = null;
		SwitchToState(eState.NONE);

		if (ControllerWaves._pInstance == null)
		{
			return;
		}

		if (ended == eState.DEFEATED)
		{
			ControllerWaves._pInstance.OnBossDefeated();
		}
		else if (ended == eState.ESCAPING)
		{
			ControllerWaves._pInstance.OnBossEscaped();
		}
	}

	private void PayBonus()
	{
		if (ControllerEarningsPerSecond._pInstance == null)
		{
			return;
		}

		double gold = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(_rewardMinutes, true);
		if (gold > 0.0)
		{
			ControllerCurrency.CoinsAdd(gold, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
		}
	}

	private BossPortal MakePortal()
	{
		GameObject prefab = Resources.Load<GameObject>(PREFAB_PORTAL);
		if (prefab == null)
		{
			return null;
		}

		// A prefab asset without the portal's parts (its art is blank here) gets them; kept
		// inactive so they do not wake on the asset.
		prefab.SetActive(false);
		if (prefab.GetComponent<BossPortal>() == null)
		{
			if (prefab.GetComponent<Animation>() == null)
			{
				prefab.AddComponent<Animation>();
			}
			prefab.AddComponent<BossPortal>();
		}

		GameObject go = Instantiate(prefab, POS_PORTAL, Quaternion.identity);
		go.name = PREFAB_PORTAL;
		if (ControllerWaves._pInstance != null)
		{
			go.transform.SetParent(ControllerWaves._pInstance.transform, true);
		}

		BossPortal portal = go.GetComponent<BossPortal>();
		if (portal._spawnPos == null)
		{
			portal._spawnPos = go.transform;
		}
		return portal;
	}

	private float ComputeBossHealth()
	{
		float fruitHealth = _fruitHealthBase * Mathf.Pow(_fruitHealthGrowth, Mathf.Max(ControllerLevel._pLevelCurrent - 1, 0));
		return fruitHealth * _healthMultiplier;
	}

	private void SwitchToState(eState state)
	{
		_state = state;
		_timerState = 0.0f;
	}

	private void LoadData()
	{
		TextAsset asset = Resources.Load<TextAsset>(DATA_FILE);
		if (asset == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no " + DATA_FILE + ", defaults used");
			return;
		}

		JsonData root = JsonMapper.ToObject(asset.text);
		JsonData boss = root.TryGet("boss");
		JsonData waves = root.TryGet("waves");

		float value;
		if (boss.TryGetFloatChildValue("healthMultiplier", out value, false)) { _healthMultiplier = value; }
		if (boss.TryGetFloatChildValue("timeLimit", out value, false)) { _timeLimit = value; }
		if (boss.TryGetFloatChildValue("rewardMinutes", out value, false)) { _rewardMinutes = value; }
		if (waves.TryGetFloatChildValue("fruitHealthBase", out value, false)) { _fruitHealthBase = value; }
		if (waves.TryGetFloatChildValue("fruitHealthGrowth", out value, false)) { _fruitHealthGrowth = value; }

		JsonData names = boss.TryGet("names", JsonType.Array);
		if (names != null && names.Count > 0)
		{
			_bossNames = new string[names.Count];
			for (int i = 0; i < names.Count; i++)
			{
				string name;
				_bossNames[i] = names[i].TryGetStringValue(out name, true) ? name : "Boss";
			}
		}
	}
}
