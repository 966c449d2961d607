using System;
using UnityEngine;

/// <summary>
/// Moves the field on from one level to the next, as a mill turning the forest: once a level is
/// won the next stretch of forest is chosen (_OnSceneChangeChosen), the old fruits are cleared and,
/// after the change, the new level's look (its theme, one per set of ten levels) and music are
/// set (_OnSceneChangeComplete). A change waits while a boss's hat unlock is being shown.
/// </summary>
public class ControllerEnviroMill : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ControllerEnviroMill - ";

	private const int LEVELS_PER_THEME = 10;

	private const float TIME_SCENE_CHANGE = 2.0f;
	private const float TIME_MUSIC_FADE = 1.0f;

	/// <summary>
	/// Shortest hold for a paused transition: past the hat unlock screen's delay, so the screen
	/// is up before the hold is judged over.
	/// </summary>
	private const float TIME_PAUSE_MIN = 2.5f;

	private const string MUSIC_BOSS = "BOSS";

	/// <summary>
	/// Where the next stretch of forest lies from this one.
	/// </summary>
	private readonly Vector3 OFFSET_NEXT_SCENE = new Vector3(15.0f, 0.0f, 0.0f);

	private enum eState
	{
		IDLE,
		WAITING,
		CHANGING,
	}

	/// <summary>
	/// The next scene has been chosen (its offset from this one); the change starts.
	/// </summary>
	public static Action<Vector3> _OnSceneChangeChosen;

	/// <summary>
	/// The change is over: the new level's scene is in place.
	/// </summary>
	public static Action _OnSceneChangeComplete;

	private static ControllerEnviroMill _instance;
	private static eEnviroTheme _currentTheme = eEnviroTheme.FOREST;

	/// <summary>
	/// The look of each theme, by (int)eEnviroTheme; only the current one is shown.
	/// </summary>
	[SerializeField]
	private GameObject[] _themeObjects = new GameObject[0];

	private eState _state = eState.IDLE;
	private float _timerState;

	/// <summary>
	/// Holds the next level transition (set when a boss is beaten, for its hat unlock screen);
	/// cleared here once that screen has been seen.
	/// </summary>
	public static bool _pIsPausingLevelTransition { get; set; }

	public static bool _pExists
	{
		get { return _instance != null; }
	}

	public static bool _pIsChangingScene
	{
		get { return _instance != null && _instance._state != eState.IDLE; }
	}

	/// <summary>
	/// The theme of a level: one per set of ten levels, round the themes in turn.
	/// </summary>
	public static eEnviroTheme GetThemeForLevel(int level)
	{
		int set = Mathf.Max(1, (level + LEVELS_PER_THEME - 1) / LEVELS_PER_THEME);
		return (eEnviroTheme)((set - 1) % (int)eEnviroTheme.NUM_THEMES);
	}

	/// <summary>
	/// Plays the music of the current theme (the boss's while a boss is on).
	/// </summary>
	public static void PlayMusicForCurrentTheme()
	{
		if (SoundFacade._pExists == false)
		{
			return;
		}

		SoundFacade._pInstance.PlayMusic(ControllerBoss._pIsBossActive ? MUSIC_BOSS : _currentTheme.ToString(), TIME_MUSIC_FADE);
	}

	/// <summary>
	/// Moves on to the current level's scene (called once a level is won).
	/// </summary>
	public static void StartSceneChange()
	{
		if (_instance == null)
		{
			return;
		}

		_instance.SwitchToState(eState.WAITING);
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}

		_pIsPausingLevelTransition = false;
		_currentTheme = GetThemeForLevel(ControllerLevel._pLevelCurrent);
	}

	private void Start()
	{
		ApplyTheme();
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
		_timerState += Time.deltaTime;

		switch (_state)
		{
			case eState.WAITING:
			{
				if (_pIsPausingLevelTransition)
				{
					if (_timerState < TIME_PAUSE_MIN || IsHatUnlockShowing() || IsHudCovered())
					{
						return;
					}
					_pIsPausingLevelTransition = false;
				}

				ChooseNextScene();
				break;
			}

			case eState.CHANGING:
			{
				if (_timerState >= TIME_SCENE_CHANGE)
				{
					CompleteSceneChange();
				}
				break;
			}
		}
	}

	/// <summary>
	/// The HUD is up but another screen is over it.
	/// </summary>
	private static bool IsHudCovered()
	{
		return ScreenInRoom._pInstance != null && ScreenHelper._pHudOnTop == false;
	}

	private static bool IsHatUnlockShowing()
	{
		return Screen_HatUnlocked._pInstance != null && Screen_HatUnlocked._pInstance._pIsShowing;
	}

	private void ChooseNextScene()
	{
		Debug.Log(DEBUG_LOG_PREFIX + "moving on to level " + ControllerLevel._pLevelCurrent);

		SwitchToState(eState.CHANGING);

		// The old stretch's fruits stay behind.
		ActorDataEnemy.ReturnAllEnemies();

		if (_OnSceneChangeChosen != null)
		{
			_OnSceneChangeChosen(OFFSET_NEXT_SCENE);
		}
	}

	private void CompleteSceneChange()
	{
		SwitchToState(eState.IDLE);

		eEnviroTheme theme = GetThemeForLevel(ControllerLevel._pLevelCurrent);
		bool themeChanged = theme != _currentTheme;
		_currentTheme = theme;

		ApplyTheme();

		if (themeChanged)
		{
			PlayMusicForCurrentTheme();
		}

		Debug.Log(DEBUG_LOG_PREFIX + "level " + ControllerLevel._pLevelCurrent + " in place, theme " + _currentTheme);

		if (_OnSceneChangeComplete != null)
		{
			_OnSceneChangeComplete();
		}
	}

	private void ApplyTheme()
	{
		if (_themeObjects != null)
		{
			for (int i = 0; i < _themeObjects.Length; i++)
			{
				if (_themeObjects[i] != null && _themeObjects[i].activeSelf != (i == (int)_currentTheme))
				{
					_themeObjects[i].SetActive(i == (int)_currentTheme);
				}
			}
		}

		if (ScreenInRoom._pInstance != null)
		{
			ScreenInRoom._pInstance.UpdateCurrentTheme(_currentTheme);
		}
	}

	private void SwitchToState(eState state)
	{
		_state = state;
		_timerState = 0.0f;
	}
}
