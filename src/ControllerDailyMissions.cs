using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PrinoLix;

/// <summary>
/// Two daily missions, an easy and a hard one, picked each day from the game data's achievements
/// of a counted type (the _DM types): the easy one from the lower half of their targets, the hard
/// one from the upper half. A mission counts what happens from the moment it is picked (merges,
/// chests, spells cast...), or the creatures in play for NOM_IN_PLAY_ANY_DM; it is complete once
/// the count reaches the achievement's _pCount, and AchievementSlot pays the achievement's reward
/// when it is claimed. At the day's end unclaimed missions are dropped and new ones picked.
/// </summary>
public class ControllerDailyMissions : MonoBehaviour
{
    public enum eDmType
    {
        EASY,
        HARD,
    }

    private const string DEBUG_LOG_PREFIX = "[ControllerDailyMissions] ";

    /// <summary>
    /// The day the missions were picked, and per mission (key + eDmType): the achievement's
    /// _pItemName, the state (bit 0 complete, bit 1 claimed as for achievements), the count, and
    /// the counter's value when the mission started (-1 until it was read).
    /// </summary>
    private const string PREFS_KEY_DAY = "DM_DAY";
    private const string PREFS_KEY_MISSION = "DM_ID_";
    private const string PREFS_KEY_STATE = "DM_ST_";
    private const string PREFS_KEY_COUNT = "DM_CT_";
    private const string PREFS_KEY_BASE = "DM_BS_";

    private const string DAY_FORMAT = "yyyy-MM-dd";
    private const int NUM_MISSIONS = 2;

    private static ControllerDailyMissions _instance;

    private readonly int[] _missionIndex = { -1, -1 };
    private readonly int[] _state = new int[NUM_MISSIONS];
    private readonly int[] _count = new int[NUM_MISSIONS];
    private readonly int[] _base = { -1, -1 };
    private string _day;
    private bool _isLoaded;

    public static ControllerDailyMissions _pInstance
    {
        get { return _instance; }
    }

    /// <summary>
    /// How many missions run today: the easy one first, then the hard one.
    /// </summary>
    public static int _pNumDailyMissionsActive
    {
        get
        {
            if (_instance == null)
            {
                return 0;
            }

            int num = 0;
            while (num < NUM_MISSIONS && _instance._missionIndex[num] >= 0)
            {
                num++;
            }
            return num;
        }
    }

    /// <summary>
    /// True while a mission is complete and its reward not yet claimed.
    /// </summary>
    public static bool _pNewMissionToCollect
    {
        get
        {
            if (_instance == null)
            {
                return false;
            }

            for (int i = 0; i < NUM_MISSIONS; i++)
            {
                if (_instance._missionIndex[i] >= 0 && _instance._state[i] == (1 << 0))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private void Awake()
    {
        if (_instance != null)
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "instance already exists, there should only ever be one");
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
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
        if (GameData._pInstance == null)
        {
            return;
        }

        if (!_isLoaded)
        {
            Load();
        }

        string today = InternetTime._pFallbackNow.ToString(DAY_FORMAT, CultureInfo.InvariantCulture);
        if (today != _day)
        {
            PickMissions(today);
        }

        ProcessMissions();
    }

    //******************************************************************************

    public Achievement GetMission(eDmType type)
    {
        int index = GetMissionIndex(type);
        if (index < 0 || GameData._pInstance == null)
        {
            return null;
        }

        return GameData._pInstance.GetAchievement(index);
    }

    public bool GetMissionComplete(eDmType type)
    {
        return GetMissionIndex(type) >= 0 && (_state[(int)type] & (1 << 0)) != 0;
    }

    public bool GetMissionClaimed(eDmType type)
    {
        return GetMissionIndex(type) >= 0 && (_state[(int)type] & (1 << 1)) != 0;
    }

    public int GetMissionProgressCount(eDmType type)
    {
        return GetMissionIndex(type) >= 0 ? _count[(int)type] : 0;
    }

    /// <summary>
    /// Only a complete mission can be claimed; the claim is saved at once.
    /// </summary>
    public void SetMissionClaimed(eDmType type)
    {
        if (!GetMissionComplete(type))
        {
            return;
        }

        _state[(int)type] |= (1 << 1);
        Save((int)type);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Starts the mission over: not complete, not claimed, counting from now.
    /// </summary>
    public void ResetMission(eDmType type)
    {
        int i = (int)type;
        if (i < 0 || i >= NUM_MISSIONS)
        {
            return;
        }

        _state[i] = 0;
        _count[i] = 0;
        _base[i] = -1;
        Save(i);
    }

    //******************************************************************************

    private int GetMissionIndex(eDmType type)
    {
        int i = (int)type;
        return (i >= 0 && i < NUM_MISSIONS) ? _missionIndex[i] : -1;
    }

    private void Load()
    {
        _day = PlayerPrefs.GetString(PREFS_KEY_DAY, string.Empty);

        for (int i = 0; i < NUM_MISSIONS; i++)
        {
            // A saved mission whose achievement is no longer in the game data is dropped.
            _missionIndex[i] = FindAchievementIndex(PlayerPrefs.GetString(PREFS_KEY_MISSION + i, string.Empty));
            _state[i] = PlayerPrefs.GetInt(PREFS_KEY_STATE + i, 0);
            _count[i] = PlayerPrefs.GetInt(PREFS_KEY_COUNT + i, 0);
            _base[i] = PlayerPrefs.GetInt(PREFS_KEY_BASE + i, -1);
        }

        _isLoaded = true;
    }

    private void Save(int i)
    {
        Achievement achievement = (_missionIndex[i] >= 0) ? GameData._pInstance.GetAchievement(_missionIndex[i]) : null;

        PlayerPrefs.SetString(PREFS_KEY_MISSION + i, achievement != null ? string.Empty + achievement._pItemName : string.Empty);
        PlayerPrefs.SetInt(PREFS_KEY_STATE + i, _state[i]);
        PlayerPrefs.SetInt(PREFS_KEY_COUNT + i, _count[i]);
        PlayerPrefs.SetInt(PREFS_KEY_BASE + i, _base[i]);
    }

    private int FindAchievementIndex(string itemName)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            return -1;
        }

        int numAchievements = GameData._pInstance.GetAchievementCount();
        for (int i = 0; i < numAchievements; i++)
        {
            Achievement achievement = GameData._pInstance.GetAchievement(i);
            if (achievement != null && string.Empty + achievement._pItemName == itemName)
            {
                return i;
            }
        }

        return -1;
    }

    private void PickMissions(string today)
    {
        // Candidates in order of target, the smaller first.
        List<int> candidates = new List<int>();
        int numAchievements = GameData._pInstance.GetAchievementCount();
        for (int i = 0; i < numAchievements; i++)
        {
            Achievement achievement = GameData._pInstance.GetAchievement(i);
            if (achievement != null && achievement._pCount > 0 && IsDailyType(achievement._pType))
            {
                candidates.Add(i);
            }
        }
        candidates.Sort((a, b) =>
        {
            int byCount = GameData._pInstance.GetAchievement(a)._pCount.CompareTo(GameData._pInstance.GetAchievement(b)._pCount);
            return byCount != 0 ? byCount : a.CompareTo(b);
        });

        // With one candidate there is only an easy mission.
        int numEasy = (candidates.Count + 1) / 2;
        int easy = (numEasy > 0) ? candidates[Random.Range(0, numEasy)] : -1;

        List<int> hardPool = candidates.GetRange(numEasy, candidates.Count - numEasy);
        if (easy >= 0)
        {
            // A different kind of task from the easy one, where the data has one.
            Achievement.eAchievementType easyType = GameData._pInstance.GetAchievement(easy)._pType;
            List<int> otherType = hardPool.FindAll(i => GameData._pInstance.GetAchievement(i)._pType != easyType);
            if (otherType.Count > 0)
            {
                hardPool = otherType;
            }
        }
        int hard = (hardPool.Count > 0) ? hardPool[Random.Range(0, hardPool.Count)] : -1;

        _day = today;
        _missionIndex[(int)eDmType.EASY] = easy;
        _missionIndex[(int)eDmType.HARD] = hard;

        PlayerPrefs.SetString(PREFS_KEY_DAY, _day);
        for (int i = 0; i < NUM_MISSIONS; i++)
        {
            _state[i] = 0;
            _count[i] = 0;
            _base[i] = -1;
            Save(i);
        }
        PlayerPrefs.Save();

        Debug.Log(DEBUG_LOG_PREFIX + "New missions for " + _day + ": easy " + easy + ", hard " + hard);
    }

    private void ProcessMissions()
    {
        // The counters live on the board, the merge manager and the spells.
        if (GameBoard._pInstance == null || MergeManager._pInstance == null || ControllerSpells._pInstance == null)
        {
            return;
        }

        for (int i = 0; i < NUM_MISSIONS; i++)
        {
            if (_missionIndex[i] < 0 || (_state[i] & (1 << 0)) != 0)
            {
                continue;
            }

            Achievement achievement = GameData._pInstance.GetAchievement(_missionIndex[i]);
            if (achievement == null)
            {
                continue;
            }

            int value = ReadCounter(achievement);
            int count = value;

            if (achievement._pType != Achievement.eAchievementType.NOM_IN_PLAY_ANY_DM)
            {
                // Counts from the value when the mission started; a counter that went back (a
                // reset) starts the count again from there.
                if (_base[i] < 0 || value < _base[i])
                {
                    _base[i] = value;
                    Save(i);
                }
                count = value - _base[i];
            }

            bool changed = false;
            if (count != _count[i])
            {
                _count[i] = count;
                changed = true;
            }

            if (count >= achievement._pCount)
            {
                _state[i] |= (1 << 0);
                changed = true;
                Debug.Log(DEBUG_LOG_PREFIX + (eDmType)i + " mission complete: " + achievement._pItemName);
            }

            if (changed)
            {
                Save(i);
            }
        }
    }

    private static bool IsDailyType(Achievement.eAchievementType type)
    {
        switch (type)
        {
            case Achievement.eAchievementType.MERGE_DM:
            case Achievement.eAchievementType.NOM_IN_PLAY_ANY_DM:
            case Achievement.eAchievementType.CHESTS_OPENED_DM:
            case Achievement.eAchievementType.FRUIT_EATEN_DM:
            case Achievement.eAchievementType.BOSSES_DEFEATED_DM:
            case Achievement.eAchievementType.ADS_WATCHED_DM:
            case Achievement.eAchievementType.NOM_GAINED_ANY_DM:
            case Achievement.eAchievementType.SPELLS_CAST_TOTAL_DM:
            case Achievement.eAchievementType.NOM_PURCHASED_ANY_DM:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The same counters ControllerAchievements reads for these types.
    /// </summary>
    private static int ReadCounter(Achievement achievement)
    {
        switch (achievement._pType)
        {
            case Achievement.eAchievementType.MERGE_DM:
                return MergeManager._pInstance.GetTotalNomMergeCount();
            case Achievement.eAchievementType.NOM_IN_PLAY_ANY_DM:
                return MergeManager._pInstance.GetInPlayCountAny();
            case Achievement.eAchievementType.CHESTS_OPENED_DM:
                return GameBoard._pInstance._pChestsOpened;
            case Achievement.eAchievementType.FRUIT_EATEN_DM:
                return GameBoard._pInstance._pFruitsEaten;
            case Achievement.eAchievementType.BOSSES_DEFEATED_DM:
                return GameBoard._pInstance._pBossesKilled;
            case Achievement.eAchievementType.ADS_WATCHED_DM:
                return GameBoard._pInstance._pAdsWatched;
            case Achievement.eAchievementType.NOM_GAINED_ANY_DM:
                return MergeManager._pInstance.GetNomGainedCount(achievement._pTypeData - 1);
            case Achievement.eAchievementType.SPELLS_CAST_TOTAL_DM:
                return ControllerSpells._pInstance.GetTotalSpellCastCount();
            case Achievement.eAchievementType.NOM_PURCHASED_ANY_DM:
                return MergeManager._pInstance.GetNomPurchaseCountTotal();
            default:
                return 0;
        }
    }
}
