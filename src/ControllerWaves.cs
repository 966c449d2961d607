using LitJson;
using UnityEngine;

/// <summary>
/// Runs the current level on the field: fruits grow in waves, a few at a time, and the level is
/// won after enough of them have been eaten (ControllerLevel.IncrementLevel, then the environment
/// moves on to the next level). Every tenth level is a boss level instead, run by ControllerBoss;
/// when a boss gets away, a wave of fruit has to be eaten before it can be summoned again.
/// Designer values come from Resources/WaveData.
/// </summary>
public class ControllerWaves : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ControllerWaves - ";

	private const string DATA_FILE = "WaveData";
	private const string PREFAB_FRUIT = "Fruit";

	private const float FIELD_HALF_WIDTH = 3.0f;
	private const float FIELD_DEPTH_MIN = -1.5f;
	private const float FIELD_DEPTH_MAX = 2.5f;
	private const float DIST_BETWEEN_FRUITS_MIN = 1.0f;
	private const int SPAWN_POSITION_TRIES = 8;

	private static ControllerWaves _instance;

	[SerializeField]
	private Transform _monstersParent = null;
	[SerializeField]
	private Transform _enemiesParent = null;

	// Designer values (defaults used when the data file lacks them).
	private int _killsBase = 8;
	private int _killsPerZone = 1;
	private int _fruitsAliveMax = 4;
	private float _timeSpawnInterval = 1.2f;
	private float _timeLevelIntro = 1.0f;
	private float _fruitHealthBase = 6.0f;
	private float _fruitHealthGrowth = 1.15f;
	private int _fruitTypes = 6;

	private bool _levelActive;
	private bool _levelComplete;
	private bool _isBossRetryWave;
	private Vector3 _levelOrigin;
	private int _kills;
	private int _killsNeeded = 1;
	private float _timerIntro;
	private float _timerSpawn;

	public static ControllerWaves _pInstance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Where the creatures and the hero are kept in the scene.
	/// </summary>
	public static Transform _pMonstersParentTrans
	{
		get { return _instance != null ? _instance._monstersParent : null; }
	}

	public bool _pLevelActive
	{
		get { return _levelActive; }
	}

	/// <summary>
	/// Fruits eaten this level against the fruits needed, 0 to 1.
	/// </summary>
	public float _pLevelProgressNormalised
	{
		get { return _killsNeeded > 0 ? Mathf.Clamp01((float)_kills / (float)_killsNeeded) : 0.0f; }
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}

		LoadData();

		if (_monstersParent == null)
		{
			_monstersParent = MakeChild("Monsters");
		}
		if (_enemiesParent == null)
		{
			_enemiesParent = MakeChild("Enemies");
		}

		ActorLogicEnemy._OnEnemyKilled += OnEnemyKilled;
		ControllerEnviroMill._OnSceneChangeComplete += OnSceneChangeComplete;
	}

	private void Start()
	{
		SetUpNewLevel(Vector3.zero, true, false);
	}

	private void OnDestroy()
	{
		ActorLogicEnemy._OnEnemyKilled -= OnEnemyKilled;
		ControllerEnviroMill._OnSceneChangeComplete -= OnSceneChangeComplete;

		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Starts the current level around the origin. resetProgress starts its fruit count from zero;
	/// spawnImmediately skips the short pause before the first fruit.
	/// </summary>
	public void SetUpNewLevel(Vector3 levelOrigin, bool resetProgress, bool spawnImmediately)
	{
		_levelOrigin = levelOrigin;

		if (resetProgress)
		{
			_kills = 0;
			_isBossRetryWave = false;
		}

		_killsNeeded = ComputeKillsNeeded();
		_levelActive = true;
		_levelComplete = false;
		_timerIntro = spawnImmediately ? 0.0f : _timeLevelIntro;
		_timerSpawn = 0.0f;

		Debug.Log(DEBUG_LOG_PREFIX + "level " + ControllerLevel._pLevelCurrent + " set up, " + _killsNeeded + " fruits to eat" + (ControllerBoss._pIsBossLevel ? ", boss level" : ""));
	}

	/// <summary>
	/// Stops the level; with returnEnemies its fruits (and boss) leave the field.
	/// </summary>
	public void ShutDownLevel(bool returnEnemies)
	{
		_levelActive = false;

		if (ControllerBoss._pInstance != null)
		{
			ControllerBoss._pInstance.CancelBoss();
		}

		if (returnEnemies)
		{
			ActorDataEnemy.ReturnAllEnemies();
		}
	}

	/// <summary>
	/// Called by ControllerBoss once a boss is beaten: the level is won.
	/// </summary>
	public void OnBossDefeated()
	{
		if (_levelActive == false || _levelComplete)
		{
			return;
		}

		CompleteLevel();
	}

	/// <summary>
	/// Called by ControllerBoss when a boss got away: a wave of fruit comes before the next try.
	/// </summary>
	public void OnBossEscaped()
	{
		if (_levelActive == false || _levelComplete)
		{
			return;
		}

		_isBossRetryWave = true;
		_kills = 0;
		_killsNeeded = ComputeKillsNeeded();
		_timerIntro = _timeLevelIntro;
		_timerSpawn = 0.0f;

		Debug.Log(DEBUG_LOG_PREFIX + "boss got away, " + _killsNeeded + " fruits before the next try");
	}

	private void Update()
	{
		if (_levelActive == false || _levelComplete)
		{
			return;
		}

		if (ControllerEnviroMill._pIsChangingScene)
		{
			return;
		}

		if (_timerIntro > 0.0f)
		{
			_timerIntro -= Time.deltaTime;
			return;
		}

		if (ControllerBoss._pIsBossLevel && _isBossRetryWave == false)
		{
			if (ControllerBoss._pInstance != null)
			{
				if (ControllerBoss._pInstance._pIsIdle)
				{
					ControllerBoss._pInstance.SummonBoss();
				}
				return;
			}
		}

		UpdateSpawning();
	}

	private void UpdateSpawning()
	{
		_timerSpawn -= Time.deltaTime;
		if (_timerSpawn > 0.0f)
		{
			return;
		}

		// The spawn rate spell shortens the interval; a fruit party brings several fruits a spawn.
		int alive = ActorDataEnemy._pNumEnemiesAlive;
		int perSpawn = Mathf.Max(1, Mathf.RoundToInt(SpellFruitParty._pSpawnCountMultiplier));
		if (alive >= _fruitsAliveMax * perSpawn || _kills + alive >= _killsNeeded)
		{
			return;
		}

		_timerSpawn = _timeSpawnInterval / SpellSpawnRate._pSpawnRateMultiplier;
		for (int i = 0; i < perSpawn && _kills + alive + i < _killsNeeded; i++)
		{
			SpawnFruit();
		}
	}

	private void SpawnFruit()
	{
		Vector3 pos = FindSpawnPosition();

		ActorLogicEnemy fruit = DorreVo.ActorDataBase.CreateActor(PREFAB_FRUIT, pos) as ActorLogicEnemy;
		if (fruit == null)
		{
			Debug.LogError(DEBUG_LOG_PREFIX + "could not make a fruit");
			return;
		}

		fruit.transform.SetParent(_enemiesParent, true);
		fruit.SetUpEnemy(ComputeFruitHealth(), false, Random.Range(0, _fruitTypes));

		if (SquadController._pSquadEnemy != null)
		{
			SquadController._pSquadEnemy.AddMember(fruit);
		}

		ActorVisualEnemy visual = fruit.GetComponent<ActorVisualEnemy>();
		if (visual != null)
		{
			// While the magician spell runs, the fruits are conjured (the spell's spawn move).
			visual.StartSpawnProcedure(null, SpellMagician._pSpawnsByMagic);
		}
	}

	/// <summary>
	/// A random spot on the field, kept clear of the fruits already there when possible.
	/// </summary>
	private Vector3 FindSpawnPosition()
	{
		Vector3 pos = _levelOrigin;

		for (int i = 0; i < SPAWN_POSITION_TRIES; i++)
		{
			pos = _levelOrigin + new Vector3(Random.Range(-FIELD_HALF_WIDTH, FIELD_HALF_WIDTH), 0.0f, Random.Range(FIELD_DEPTH_MIN, FIELD_DEPTH_MAX));

			ActorLogicEnemy nearest;
			if (ActorDataEnemy.GetNearestEnemyToPos(pos, out nearest) >= DIST_BETWEEN_FRUITS_MIN)
			{
				break;
			}
		}

		return pos;
	}

	private void OnEnemyKilled(ActorLogicEnemy enemy, int killerId)
	{
		if (_levelActive == false || _levelComplete || enemy._pIsBoss)
		{
			return;
		}

		_kills++;

		if (_kills < _killsNeeded)
		{
			return;
		}

		if (ControllerBoss._pIsBossLevel && _isBossRetryWave && ControllerBoss._pInstance != null)
		{
			// The wave is done: the boss is summoned again.
			_isBossRetryWave = false;
			_kills = 0;
			return;
		}

		CompleteLevel();
	}

	private void CompleteLevel()
	{
		_levelComplete = true;

		Debug.Log(DEBUG_LOG_PREFIX + "level " + ControllerLevel._pLevelCurrent + " complete");

		ControllerLevel._pInstance.IncrementLevel();

		if (ControllerEnviroMill._pExists)
		{
			ControllerEnviroMill.StartSceneChange();
		}
		else
		{
			SetUpNewLevel(Vector3.zero, true, false);
		}
	}

	private void OnSceneChangeComplete()
	{
		SetUpNewLevel(Vector3.zero, true, false);
	}

	/// <summary>
	/// Eight fruits, one more for each zone of the set (the debug cheat makes it one).
	/// </summary>
	private int ComputeKillsNeeded()
	{
		if (GameDefines.GlobalDefines._cheatSmallLevels)
		{
			return 1;
		}

		return Mathf.Max(1, _killsBase + _killsPerZone * (ControllerLevel._pZoneCurrent - 1));
	}

	private float ComputeFruitHealth()
	{
		return _fruitHealthBase * Mathf.Pow(_fruitHealthGrowth, Mathf.Max(ControllerLevel._pLevelCurrent - 1, 0));
	}

	private Transform MakeChild(string childName)
	{
		GameObject go = new GameObject(childName);
		go.transform.SetParent(transform, false);
		return go.transform;
	}

	private void LoadData()
	{
		TextAsset asset = Resources.Load<TextAsset>(DATA_FILE);
		if (asset == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no " + DATA_FILE + ", defaults used");
			return;
		}

		JsonData waves = JsonMapper.ToObject(asset.text).TryGet("waves");

		_killsBase = waves.TryGetInt("killsBase", _killsBase);
		_killsPerZone = waves.TryGetInt("killsPerZone", _killsPerZone);
		_fruitsAliveMax = waves.TryGetInt("fruitsAliveMax", _fruitsAliveMax);
		_fruitTypes = Mathf.Max(1, waves.TryGetInt("fruitTypes", _fruitTypes));

		float value;
		if (waves.TryGetFloatChildValue("timeSpawnInterval", out value, false)) { _timeSpawnInterval = value; }
		if (waves.TryGetFloatChildValue("timeLevelIntro", out value, false)) { _timeLevelIntro = value; }
		if (waves.TryGetFloatChildValue("fruitHealthBase", out value, false)) { _fruitHealthBase = value; }
		if (waves.TryGetFloatChildValue("fruitHealthGrowth", out value, false)) { _fruitHealthGrowth = value; }
	}
}
