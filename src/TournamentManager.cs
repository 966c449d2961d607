/*
 * Runs a single-player "tournament" against nine fake opponents and persists it across sessions
 * with PlayerPrefs. Update gates everything on the level and merge controllers existing, then
 * waits for a session start plus a short cooldown. After that it starts a new tournament when none
 * is active. While time remains it records the player's best gold per second and per-minute
 * reward, and once expired it requests the results popup. HandleSessionStart loads the saved state
 * on start and resume, PrepareForSessionEnd saves it on pause and quit, and the ranking and reward
 * getters read limits from TournamentManagerParams.
 */
using Mirevex_Games.PopMonster;
using PrinoLix;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class TournamentManager : MirevexMonoSingleton<TournamentManager>
{
	#region Public Enums

	public enum eRewardType
	{
		GEMS,
		GOLDEN_GIFTS,
		COINS_LARGE,
		COINS_SMALL
	}

	#endregion Public Enums

	/// <summary>
	/// PlayerPrefs keys; names are stored as SAVE_KEY_NAMES plus the slot index 0 to 8, one key per
	/// opponent.
	/// </summary>
	private const string SAVE_KEY_EXPIRY_TIME = "TNMT_ET";
	private const string SAVE_KEY_NAMES = "TNMT_NM";
	private const string SAVE_KEY_TOURNAMENT_ACTIVE = "TNMT_TA";
	private const string SAVE_KEY_TOURNAMENT_ENDED = "TNMT_TE";
	private const string SAVE_KEY_GOLD_PER_SECOND = "TNMT_GPS";
	private const string SAVE_KEY_MAX_GOLD_PER_SECOND = "TNMT_MGPS";
	private const string SAVE_KEY_MAX_GOLD_REWARD_PER_MINUTE = "TNMT_MGRPM";
	
	/// <summary>
	/// Seconds Update waits after each session start before running tournament logic, so freshly
	/// loaded state settles first.
	/// </summary>
	private const float MINIMIZE_COOLDOWN = .25f;

	/// <summary>
	/// Set when the app pauses during a full-screen ad, so the matching resume skips reloading
	/// saved state and the session stays live.
	/// </summary>
	private bool _isPausingForAd = false;
	private System.DateTime _expiryTime;
	private string[] _playerNames;
	/// <summary>
	/// Player's gold per second when the tournament began; every fake opponent's score is this
	/// times a per-slot multiplier.
	/// </summary>
	private double _baseGoldPerSecond;
	/// <summary>
	/// Best gold per second seen during the tournament; it only ever rises, and it is the player's
	/// score in GetPlayerPosition.
	/// </summary>
	private double _maxGoldPerSecond;
	private double _maxGoldRewardPerMinute;
	private bool _tournamentActive = false;
	private bool _tournamentEnded = false;
	/// <summary>
	/// Seconds of eligible frames (HUD on top, no FTUE) to wait after expiry before requesting the
	/// results popup.
	/// </summary>
	private float _initialWait;
	private float _minimizeCoolDownTimer = 0;
	private bool _hasDoneSessionStart = false;

	private bool _hasInitalised = false;

	private bool _maxLevel = false;

	//Public defs
	public bool _pTournamentActive { get { return _tournamentActive; } }
	public bool _pMaxLevel { get { return _maxLevel; } }
	public double _pBaseGoldPerSecond { get { return _baseGoldPerSecond; } }
	public double _pMaxGoldPerSecond { get { return _maxGoldPerSecond; } }
	public double _pMaxGoldRewardPerMinute { get { return _maxGoldRewardPerMinute; } }
	/// <summary>
	/// Negative once the tournament has expired, and 0 when there is no instance; Update treats
	/// anything at or below 0 as ended.
	/// </summary>
	public static float _pSecondsUntilTournamentEnd { get { if (_pInstance == null) return 0; return (float)(_pInstance._expiryTime - InternetTime._pFallbackNow).TotalSeconds; } }
	public static string _pTimeUntilTournamentEndString { get { if (_pInstance == null) return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0)); if(GameData._pInstance == null) return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0)); return GameDefines.GlobalDefines.TimeSpanToFormattedString(_pInstance._expiryTime - InternetTime._pFallbackNow); } }
	public bool _pCanShowTournament { get { return GameFeaturePermissions.CheckPermission(eFeature.LEADERBOARDS); } }


	public int _pUnlockLevel { get { return _pParams._nommieActiveLevel; } }

	public static bool _pHasInitalised { get { return _pInstance._hasInitalised; } }

	/// <summary>
	/// Null when GameData has no instance, so every member reading params needs GameData loaded
	/// first.
	/// </summary>
	private TournamentManagerParams _pParams { get { return (GameData._pInstance == null) ? null : GameData._pInstance._tournamentManagerParams; } }

	/// <summary>
	/// Pool of opponent names, shuffled in place by JumbleNames; each new tournament copies its
	/// first nine into _playerNames.
	/// </summary>
	public string[] _fakeNames = new string[] { "Alimetrol1", "Ametrad", "Ann0uncer", "AshTales", "B3ttypens", "BiggRida", "BingTricked", "BoxBear182", "Boxworka7", "BristleTman", "BroadcastWicked", "Bugginelnes", "Carelord22", "Carligat0", "Cemcost", "Cha1nkspy", "Clownster123", "Coderplu5", "Cognesian", "C00ledcopi", "Coverforhead", "Covervik",
	"Datapeals", "DictatorUnique1", "Ditanna", "Divisionv33", "Elftastic", "Elon401", "Faubbson", "FluentSnoop", "ForumDown", "FreeloGirl", "GambitCookie", "Goofyketion", "GrabsBrainy", "Grourgas", "Gurupticom", "Harangeol", "HipNice", "Holyndussa", "Ickeriliz", "Islandeech",
	"Jeanentvia", "Kadmeette", "KatShopping", "KentrosChase", "Klughborgs", "KoolHood", "Kurisuund3", "Leoncorpte", "L0ehman", "Logomsoftwa", "Loomniki", "LudaBuggy77", "Lunaticen", "MadePira", "MagicTwistie", "MajorBen", "MamaMaxi1",
	"Mesopuljo", "Mjetwoodru", "Moonboom", "Mphikumi", "Nighterer", "Nipisbard", "Ortsamee", "PacScoop6", "PapaBlondie", "Patinano", "Polacan", "Polently", "Properfa", "Quetryam", "RacerNozy74", "RayBigg", "Realcompsi", "Roseerline", "Royallwag", "Sablink", "Salitage", "Schoolatwo", "Seesmixon", "Sk8rcknang", "SkaterKrypto", "SkillfulTinker", "SlashChoose", "Smartermo", "Smoothesta", "SteenInstant", "Stualent", "SuperScoop", "TalesCurious", "Talessalway", "Themased1", "TopAngelic333", "TrickyIan", "Tubemobal", "Viaconiti", "WeareFor1", "Wearetell", "Writingred" };
	private static Color TIME_COLOUR = new Color(0.5f, 0.5f, 0.7f);

	private void Start()
	{
		AddDebugMenu();

		// Nine opponent slots; this must exist before HandleSessionStart fills it from saved keys.
		_playerNames = new string[9];
		_tournamentActive = false;
		_tournamentEnded = false;
		_maxLevel = false;
		_initialWait = 2;

		HandleSessionStart();
	}

	private void Update()
	{
		if (MergeManager._pInstance == null)
		{
			return;
		}

		if (ControllerLevel._pInstance == null)
		{
			return;
		}

		// Recomputed every frame so reaching the highest monster level stops new tournaments from
		// being started.
		_maxLevel = false;
		if(ControllerLevel._pHighestMonsterIndexSeen >= MergeManager._pInstance.MaxMonsterLevel())
		{
			_maxLevel = true;
		}

		// Cleared by PrepareForSessionEnd on a non-ad pause, which freezes tournament logic until
		// HandleSessionStart runs again.
		if (_hasDoneSessionStart == false)
		{
			return;
		}

		_minimizeCoolDownTimer += Time.deltaTime;
		if (_minimizeCoolDownTimer < MINIMIZE_COOLDOWN)
		{
			return;
		}

		// Set only after the cooldown, so _pHasInitalised reports false for the first quarter
		// second of each session.
		_hasInitalised = true;

		if (ControllerEarningsPerSecond._pInstance != null)
		{

			// Starts a tournament only when none is active; an expired one stays active, so the
			// next one starts only after something external clears the flag.
			if (GameData._pInstance != null && GameData._pInstance._useTournement && _pCanShowTournament && _pTournamentActive == false && _maxLevel == false)
			{ //if we haven't made a new tourney
				InitialiseTournament();
			}

			if (_tournamentActive)
			{
				if (_pSecondsUntilTournamentEnd > 0)
				{ //if the tourney is active
					double tournamentMaxGoldPerSecond = ControllerEarningsPerSecond._pInstance.GetMaxGoldPerSecond(false, false);

					if (tournamentMaxGoldPerSecond > _maxGoldPerSecond)
					{
						_maxGoldPerSecond = tournamentMaxGoldPerSecond;
					}

					// Earnings for one minute; like gold per second, only a new maximum is kept.
					double goldRewardForMinute = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(1, false);
					if (goldRewardForMinute > _maxGoldRewardPerMinute)
					{
						_maxGoldRewardPerMinute = goldRewardForMinute;
					}
				}
				else
				{
					_tournamentEnded = true;

					if (ScreenHelper._pHudOnTop == true && ControllerFtue._pFtueActive == false)
					{
						// Counts down only on frames with the HUD on top and no FTUE running, then
						// clamps at 0.
						_initialWait = Mathf.Max(_initialWait - Time.deltaTime, 0);
						if (_initialWait == 0)
						{
							Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_TournamentResults._pInstance, null, null);
						}
					}
				}
			}
		}
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause == false)
		{
			if(_isPausingForAd == false)
			{
				HandleSessionStart();
			}
		}
		else
		{
			// Records whether this pause comes from a full-screen ad; the resume branch above
			// reads it to decide whether to reload.
			_isPausingForAd = PrinoLix.Ads.AdFacade._pInstance != null
				&& PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd;

			PrepareForSessionEnd();
		}
	}

	public void OnApplicationQuit()
	{
		PrepareForSessionEnd();
	}

	private void HandleSessionStart()
	{
		// Saved values are read only if a tournament was ever saved; otherwise the defaults from
		// Start stay in place.
		if (PlayerPrefs.HasKey(SAVE_KEY_TOURNAMENT_ACTIVE))
		{
			int activeVal = PlayerPrefs.GetInt(SAVE_KEY_TOURNAMENT_ACTIVE, 0);
			_tournamentActive = (activeVal == 0) ? false : true;

			int endedVal = PlayerPrefs.GetInt(SAVE_KEY_TOURNAMENT_ENDED, 0);
			_tournamentEnded = (endedVal == 0) ? false : true;

			// A missing or unparsable expiry falls back to now, which makes a saved active
			// tournament count as expired at once.
			string expiryTimeStr = PlayerPrefs.HasKey(SAVE_KEY_EXPIRY_TIME) ? PlayerPrefs.GetString(SAVE_KEY_EXPIRY_TIME) : InternetTime._pFallbackNow.ToString();

			if (System.DateTime.TryParse(expiryTimeStr, out _expiryTime) == false)
			{
				_expiryTime = InternetTime._pFallbackNow;
			}

			//names
			for (int i = 0; i < 9; i++)
			{
				string key = SAVE_KEY_NAMES + i.ToString();
				if (PlayerPrefs.HasKey(key))
				{
					_playerNames[i] = PlayerPrefs.GetString(key);
				}
			}

			// Gold values are stored as strings to keep double precision; a missing key or failed
			// parse gives 100.
			string baseGoldPerSecondString = PlayerPrefs.GetString(SAVE_KEY_GOLD_PER_SECOND, "100");
			if (double.TryParse(baseGoldPerSecondString, out _baseGoldPerSecond) == false)
			{
				_baseGoldPerSecond = 100;
			}

			string maxGoldPerSecondString = PlayerPrefs.GetString(SAVE_KEY_MAX_GOLD_PER_SECOND, "100");
			if (double.TryParse(maxGoldPerSecondString, out _maxGoldPerSecond) == false)
			{
				_maxGoldPerSecond = 100;
			}

			string maxGoldRewardString = PlayerPrefs.GetString(SAVE_KEY_MAX_GOLD_REWARD_PER_MINUTE, "100");
			if (double.TryParse(maxGoldRewardString, out _maxGoldRewardPerMinute) == false)
			{
				_maxGoldRewardPerMinute = 100;
			}
		}

		// Restarts the cooldown in Update so the reloaded state waits another quarter second
		// before use.
		_hasInitalised = false;
		_minimizeCoolDownTimer = 0;
		_hasDoneSessionStart = true;
	}

	private void PrepareForSessionEnd()
	{
		PlayerPrefs.SetInt(SAVE_KEY_TOURNAMENT_ACTIVE, (_tournamentActive == true ? 1 : 0));
		PlayerPrefs.SetInt(SAVE_KEY_TOURNAMENT_ENDED, (_tournamentEnded == true ? 1 : 0));
		PlayerPrefs.SetString(SAVE_KEY_GOLD_PER_SECOND, _baseGoldPerSecond.ToString());
		PlayerPrefs.SetString(SAVE_KEY_MAX_GOLD_PER_SECOND, _maxGoldPerSecond.ToString());
		PlayerPrefs.SetString(SAVE_KEY_MAX_GOLD_REWARD_PER_MINUTE, _maxGoldRewardPerMinute.ToString());

		for (int i = 0; i < 9; i++)
		{
			PlayerPrefs.SetString(SAVE_KEY_NAMES + i.ToString(), _playerNames[i]);
		}

		// Written with DateTime's default current-culture format, which DateTime.TryParse in
		// HandleSessionStart reads back.
		string expiryTimeStr = _expiryTime.ToString();
		PlayerPrefs.SetString(SAVE_KEY_EXPIRY_TIME, expiryTimeStr);

		PlayerPrefs.Save();

		// Left true during ad pauses so tournament tracking carries on as if no session break
		// happened.
		if (_isPausingForAd == false)
		{
			_hasDoneSessionStart = false;
		}
	}

	/// <summary>
	/// Skips and leaves the tournament inactive at max level; otherwise it picks nine random
	/// opponent names and sets expiry to now plus the configured hours, for example 24 hours giving
	/// 86400 seconds. It then takes the baseline and running maximums from current earnings.
	/// </summary>
	public void InitialiseTournament()
	{
		if (_maxLevel == true)
		{
			_tournamentActive = false;
			return;
		}
		
		JumbleNames();

		_playerNames = new string[9];

		for (int i = 0; i < 9; i++)
		{
			_playerNames[i] = _fakeNames[i];
		}

		int secondsInTotal = _pParams._tournamentLengthHours * 60 * 60; //hours * 60m * 60s

		_expiryTime = InternetTime._pFallbackNow + new TimeSpan(0, 0, secondsInTotal);
		if (ControllerEarningsPerSecond._pInstance != null)
		{
			//This shouldn't be able to be 0 because we would be max level
			_baseGoldPerSecond = ControllerEarningsPerSecond._pInstance.GetMaxGoldPerSecond(false, false);

			// Initialising to this value to just prevent extreme cases of the player no putting any minions down for a while
			_maxGoldPerSecond = ControllerEarningsPerSecond._pInstance.GetMaxGoldPerSecond(false, false);

			// This shouldn't be 0, we aren't at max level if it is.
			_maxGoldRewardPerMinute = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(1, false);
		}
		else
		{
			_baseGoldPerSecond = 100;
			_maxGoldPerSecond = 100;
			// Defaults used only when no earnings controller exists.
			_maxGoldRewardPerMinute = 6000;
		}

		_tournamentActive = true;
		_tournamentEnded = false;

		_initialWait = 2;
	}

	private void JumbleNames()
	{
		// Makes as many random pair swaps as there are names; the two indices may match, which
		// leaves that step a no-op.
		for (int i = 0; i < _fakeNames.Length; i++)
		{
			int length = _fakeNames.Length;
			int firstVal = UnityEngine.Random.Range(0, length);
			int secondVal = UnityEngine.Random.Range(0, length);

			string tempLocation = _fakeNames[firstVal];
			_fakeNames[firstVal] = _fakeNames[secondVal];
			_fakeNames[secondVal] = tempLocation;
		}
	}

	public string GetName(int index)
	{
		if (_playerNames != null && index >= 0 && index < _playerNames.Length)
		{
			return _playerNames[index];
		}
		else
		{
			return "????????";
		}
	}

	/// <summary>
	/// Returns the zero-based rank as the first slot whose fake score the player beats. For
	/// example, with base 100, multipliers 10, 8, 6 and a best of 700, the scores 1000 and 800 are
	/// not beaten but 600 is, so it returns 2. If no slot is beaten it returns 9, and it reads nine
	/// multipliers.
	/// </summary>
	public int GetPlayerPosition()
	{
		for (int i = 0; i < 9; i++)
		{

			double fakePlayerEarning = _pBaseGoldPerSecond * _pParams._fakeScoreMultiplier[i];
			if (_maxGoldPerSecond > fakePlayerEarning)
			{
				return i;
			}
		}

		return 9;
	}

	/// <summary>
	/// Maps the configured type code for a position: 0 gems, 1 golden gifts, 2 large coins, 3 small
	/// coins. Any other code, a missing array or an out-of-range position gives small coins.
	/// </summary>
	public eRewardType GetRewardType(int position)
	{
		if(_pParams._prizeType != null)
		{
			if (position >= 0 && position < _pParams._prizeType.Length)
			{
				switch (_pParams._prizeType[position])
				{
					case 0 : return eRewardType.GEMS;
					case 1 : return eRewardType.GOLDEN_GIFTS;
					case 2 : return eRewardType.COINS_LARGE;
					case 3 : return eRewardType.COINS_SMALL;
					default : return eRewardType.COINS_SMALL;
				}
			}
		}

		return eRewardType.COINS_SMALL;
	}

	public double GetFakeScoreMultiplier(int index)
	{
		if (index >= 0 && index < _pParams._fakeScoreMultiplier.Length)
		{
			return _pParams._fakeScoreMultiplier[index];
		}

		// Fallback outside the configured range, for example index 10 gives 1.
		return 11 - index;
	}

	public double GetRewardAmount(int position)
	{
		if (_pParams._prizeAmount != null)
		{
			if (position >= 0 && position < _pParams._prizeAmount.Length)
			{
				return _pParams._prizeAmount[position];
			}
		}

		// Fallback amount when no prize is configured for that position.
		return 0.1;
	}

	private void AddDebugMenu()
	{
		MirevexDebugMenu debugMenu = new MirevexDebugMenu("TOURNAMENT");
		// Debug buttons that move the expiry to 10 seconds or 4 hours from now, to test the
		// end-of-tournament flow.
		debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "10 Secs", delegate
		{
			_expiryTime = InternetTime._pFallbackNow + new System.TimeSpan(0, 0, 10);
		}));

		debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "4 Hours", delegate
		{
			_expiryTime = InternetTime._pFallbackNow + new System.TimeSpan(4, 0, 0);
		}));

		MirevexDebugMenuManager.RegisterRootDebugMenu(debugMenu);
	}
}
