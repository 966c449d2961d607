using System.Collections.Generic;
using PrinoLix.BaaS;
using UnityEngine;
using LitJson;


/// <summary>
/// Physical implementation for a single level of the Player Level System. 
/// (Uses code semantics, so a 'level' here is really a level Index - The UI should display the level as Level + 1).
/// </summary>
[System.Serializable]
public struct PlayerLevel
{
    /// <summary>
    /// Unity serialises enum fields as their integer values, so reordering or inserting entries
    /// changes what existing assets and saved data mean.
    /// </summary>
    public enum eReward
    {
        NONE,
        GOLD,
        GEMS,
        MERGE_SLOTS,
        /// <summary>
        /// HasReward and HasRewardOfType compare against these values only in the three reward
        /// slots.
        /// </summary>
        FEATURE_SHOP,           //Was: sim currency, now purchases with Gems
        FEATURE_FLOATING_CHEST,
        FEATURE_SPELLS,
        FEATURE_PREMIUM_STORE,
        FEATURE_GOLD_FRUIT,
        FEATURE_PREMIUM_MERGE_SLOTS,
        FEATURE_24H_TIMED_CHEST,
        FEATURE_NATURES_GIFT,
        FEATURE_UPGRADES,
        FEATURE_TOURNAMENTS,
        FEATURE_FREE_NOMMIE_BOX,
        FEATURE_NURSERY,
        FEATURE_FAST_GIFTS,
    }


    [System.Serializable]
    public struct Reward
    {
        public eReward _reward;
        public int _count;

        public static Reward Null()
        {
            Reward newReward;
            newReward._reward = eReward.NONE;
            newReward._count = 0;
            return newReward;
        }
    }

    // ------------------------------------------------------------
    //  MEMBERS
    // ------------------------------------------------------------

    const int PREMIUM_MERGE_SLOT_COUNT = 5;

    public int _xp;
    public int _playerLevelIndex;


    // Used to Configure the player level from RemoteConfig
    public int _gems;
    public int _mergeSlots;
    public eReward _unlockRewardType;


    // Used to Apply player level from Playerprefs
    public Reward _reward1;
    public Reward _reward2;
    public Reward _reward3;

    // --------------------------------------------------------------
    public static PlayerLevel Null()
    {
        // Marked null by _xp == int.MinValue; IsNull checks only that field.
        PlayerLevel val = new PlayerLevel();
        val._xp = int.MinValue;
        val._reward1 = PlayerLevel.Reward.Null();
        val._reward2 = PlayerLevel.Reward.Null();
        val._reward3 = PlayerLevel.Reward.Null();
        return val;
    }

    /// <summary> Returns 'True' if this instance of PlayerLevel is the 'Null' value. </summary>
    public bool IsNull()
    {
        return _xp == int.MinValue;
    }

    public bool HasRewardOfType(eReward rewardType)
    {
        if (_reward1._reward == rewardType)
        {
            return true;
        }

        if (_reward2._reward == rewardType)
        {
            return true;
        }

        if (_reward3._reward == rewardType)
        {
            return true;
        }

        return false;
    }

    /// <summary> How many standard merge slots have been awarded from this level. </summary>
    public int GetStandardMergeSlotCount()
    {
        // Adds _count from every slot whose type is MERGE_SLOTS and ignores the other slots.
        int countMergeSlots(Reward reward)
        {
            if (reward._reward == eReward.MERGE_SLOTS)
            {
                return reward._count;
            }

            return 0;
        }

        return countMergeSlots(_reward1) + countMergeSlots(_reward2) + countMergeSlots(_reward3);
    }

    /// <summary> How many premium merge slots have been awarded from this level. </summary>
    public int GetPremiumMergeSlotCount()
    {
        // Always 0, so the premium slot count cached by the controller never grows from table
        // data.
        return 0;
    }

    public bool HasReward(eReward reward)
    {
        return _reward1._reward == reward || _reward2._reward == reward || _reward3._reward == reward;
    }
    // ---------------------------------------------------------------
    public bool Configure(JsonData configData)
    {
        if (configData == null)
        {
            return false;
        }

        bool dataChanged = false;

        // The key uses the index held before this call, since _playerLevelIndex may be overwritten
        // by this same line.
        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevel[" + _playerLevelIndex + "]._playerLevelIndex", ref _playerLevelIndex, configData, "Player Level", 0, int.MaxValue);

        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevel[" + _playerLevelIndex + "]._xp", ref _xp, configData, "Experience", 0, int.MaxValue);

        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevel[" + _playerLevelIndex + "]._gems", ref _gems, configData, "Gems", 0, int.MaxValue);

        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevel[" + _playerLevelIndex + "]._mergeSlots", ref _mergeSlots, configData, "Merge Slot", 0, int.MaxValue);

        if (configData.Contains("Feature Unlocked"))
        {
            // Applied only when the key is present; a missing key clears the unlock instead.
            dataChanged |= RemoteConfigFacade.SetEnumHelper<eReward>("PlayerLevel[" + _playerLevelIndex + "]._rewardType", ref _unlockRewardType, configData, "Feature Unlocked", System.Enum.TryParse);
        }
        else
        {
            dataChanged |= _unlockRewardType != eReward.NONE;
            _unlockRewardType = eReward.NONE;
        }


        //-- Remote Config has loaded new values for this Player Level - We need to recreate our _reward1,_reward2,_reward3 for
        //   the PlayerPrefs system.
        if (_gems > 0)
        {
            _reward1._count = _gems;
            _reward1._reward = eReward.GEMS;
        }

        // The slot count always rewrites _reward2, including clearing it back to NONE when the
        // count is 0.
        if (_mergeSlots > 0)
        {
            _reward2._count = _mergeSlots;
            _reward2._reward = eReward.MERGE_SLOTS;
        }
        else
        {
            _reward2._count = 0;
            _reward2._reward = eReward.NONE;
        }


        if (_unlockRewardType.ToString() != "")
        {
            _reward3._reward = _unlockRewardType;
        }

        return dataChanged;
    }
}


/// <summary>
/// Literal implementation/definition of all levels of the Player Level system once we adjust the physical configuration of a single level.
/// 
/// Once the player runs out of levels in the physical configuration, new levels are extrapolated from the recurring level.
/// </summary>
public class PlayerLevelData : ScriptableObject
{
    // ---------------------------------------
    //  MEMBERS
    // ---------------------------------------

    [SerializeField]
    private PlayerLevel[]   _playerLevels;

    [SerializeField]
    private PlayerLevel     _recurringLevel;

    [SerializeField]
    private int             _recurringLevelXPIncrease;

    [SerializeField]
    private int             _recurringGems;

    [SerializeField]
    private int             _existingUserStartLevel = 11;    // For users with save data, but before the Player Level feature was implemented - Start them on an XP of 0 at this level.

    private List<PlayerLevel> _playerLevelsInGame;   // The packed up levels of play in a list, that we can add and remove new levels to.

    public int _pExistingUserStartLevel { get { return _existingUserStartLevel; } }

    public List<PlayerLevel> _pPlayerLevelData { get { return _playerLevelsInGame;  } }

    // ---------------------------------------
    //  FUNCTIONS
    // ---------------------------------------
    public PlayerLevel GetPlayerLevelData(int level)
    {
        if (level < 0)
            return PlayerLevel.Null();

        // The serialised array is copied into the list on first use, so later edits to the list
        // never touch the asset.
        if (_playerLevelsInGame == null)
            _playerLevelsInGame = new List<PlayerLevel>(_playerLevels);

        // Return null if it's still null
        if (_playerLevelsInGame == null)
            return PlayerLevel.Null();

        // Get or create the player level by looking through _playerLevelsInGame & _recurring levels
        if (level < _playerLevelsInGame.Count)
        {
            return _playerLevelsInGame[level];
        }

        // Create a row of recurring level
        int xpIncrease = Mathf.Abs(_playerLevelsInGame[_playerLevelsInGame.Count - 1]._xp - _recurringLevel._xp);
        // n is 0 for the first level past the table, so that level's XP equals the recurring base.
        int n = level - _playerLevelsInGame.Count;

        // The extra xp grows with every recurring level:
        // xp = base + n * increase + (1 + 2 + … + n) * extra
        // which simplifies to: xp = base + n * increase + (n)(n+1)/2 * extra
        int extraXpIncrease = ((n) * (n + 1)) / 2;

        PlayerLevel recurringLevel = _recurringLevel;
        recurringLevel._xp += (Mathf.Abs(xpIncrease) * n) + (extraXpIncrease * _recurringLevelXPIncrease);
        // Recurring levels carry _recurringGems, while their reward slots stay those of the
        // _recurringLevel asset.
        recurringLevel._unlockRewardType = PlayerLevel.eReward.GEMS;
        recurringLevel._gems = _recurringGems;

        return recurringLevel;
    }

    public void Configure(JsonData configData)
    {
        if (configData == null)
        {
            return;
        }

        if (!configData.IsArray)
        {
            return;
        }

        // Copied from the serialised table on first use, so configuration merges into the existing
        // levels instead of replacing them.
        if (_playerLevelsInGame == null)
            _playerLevelsInGame = new List<PlayerLevel>(_playerLevels);

        int numLevels = configData.Count;

        int numLevelsDiff = Mathf.Abs(numLevels - _pPlayerLevelData.Count);

        // Add new levels, if it's there's more configuration levels than the game levels
        if (numLevels > _playerLevelsInGame.Count)
        {
            for (int i = 0; i < numLevelsDiff; i++)
            {
                _playerLevelsInGame.Insert(_pPlayerLevelData.Count, default(PlayerLevel));
            }
        }
        // Remove new levels, if it's there's less configuration levels than the game levels
        else if (numLevels < _playerLevelsInGame.Count)
        {
            for (int i = 0; i < numLevelsDiff; i++)
            {
                _playerLevelsInGame.RemoveAt(_pPlayerLevelData.Count - 1);
            }
        }

        bool dataChanged = false;


        for (int i = 0; i < numLevels; i++)
        {
            // The struct is copied out, configured, and written back on the following line.
            PlayerLevel playerLevel = _playerLevelsInGame[i];

            playerLevel.Configure(configData[i]);

            // Because struct is a value type
            _playerLevelsInGame[i] = playerLevel;
        }

        // Level 0 has all the default recurring settings. This setting is ignore, but used as a reference for recurring level design

        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevelData._recurringLevelXPIncrease", ref _recurringLevelXPIncrease, configData[0], "Recurring Exp", 10, int.MaxValue);

        dataChanged |= RemoteConfigFacade.SetIntHelper("PlayerLevelData._recurringGems", ref _recurringGems, configData[0], "Recurring Gems", 2, int.MaxValue);
    }
}
