using System;
using UnityEngine;
using System.Collections.Generic;
using Mirevex.DebugMenu;
using PrinoLix;
using PrinoLix.BaaS;
using LitJson;


/// <summary>
/// Pairs a level number with a copy of that level's struct as it was at level-up. The struct is a
/// value type, so later table changes do not alter a request already in the queue.
/// </summary>
public class LevelUpDisplayRequest
{
    public int _level;
    public PlayerLevel _data;

    private LevelUpDisplayRequest() { }

    public LevelUpDisplayRequest(int level, PlayerLevel data)
    {
        this._level = level;
        this._data = data;
    }
}


/// <summary>
/// Controller for Player Level feature.
/// 
/// Initialised by InitialisationProxy at the application level.
/// </summary>
public class ControllerPlayerLevel : MonoBehaviour, InitialisationProxy.ITarget
{
    // -------------------------------------------------------------
    //  MEMBERS
    // -------------------------------------------------------------

    private const string DEBUG_LOG_PREFIX = "ControllerPlayerLevel - ";

    private const string SAVE_KEY_PLAYER_LEVEL = "PLALVL";
    private const string SAVE_KEY_NORMALISED_XP_PROGRESS = "PLAXP";

    /// <summary>
    /// Sentinel meaning "not loaded yet". The getter reports 0 until then, and the setter uses it
    /// to choose a full rebuild of the cached rewards.
    /// </summary>
    private const int PLAYER_LEVEL_INIT_VALUE = int.MinValue;

    private const string PREFS_KEY_PLAYER_LEVEL = "PLF";


    private int _playerLevelNumber = PLAYER_LEVEL_INIT_VALUE;

    private Queue<LevelUpDisplayRequest> _displayQueue = new Queue<LevelUpDisplayRequest>();

    // Store some data to restore at app load time.
    private int _xpProgressForLevel = 0;
    private int _totalXPToCompleteLevel = 0;
    private int _standardMergeSlotCount = 0;
    private int _premiumMergeSlotCount = 0;
    private bool _isFeatureUnlocked_Shop = false;
    private bool _isFeatureUnlocked_FloatingChest = false;
    private bool _isFeatureUnlocked_Spells = false;
    private bool _isFeatureUnlocked_PremiumStore = false;
    private bool _isFeatureUnlocked_GoldFruit = false;
    private bool _isFeatureUnlocked_PremiumSlots = false;
    private bool _isFeatureUnlocked_24HourCheat = false;
    private bool _isFeatureUnlocked_NaturesGift = false;
    private bool _isFeatureUnlocked_Upgrades = false;
    private bool _isFeatureUnlocked_Tournaments = false;
    private bool _isFeatureUnlocked_TimesAdPresent = false;
    private bool _isFeatureUnlocked_Nursery = false;
    private bool _isFeatureUnlocked_FastGifts = false;

    private float _timerShowScreen = 0.0f;
    private const float DELAY_SCREEN_SHOW = 1.0f;

    /// <summary> Singleton reference. </summary>
    private static ControllerPlayerLevel _instance;    

    /// <summary> Getter singleton reference. </summary>
    public static ControllerPlayerLevel _pInstance
    {
        get { return _instance; }
    }

    InitialisationState InitialisationProxy.ITarget._pInitialisationState
    {
        get { return _initState; }
        set { _initState = value; }
    }
    private InitialisationState _initState;

    /// <summary> Current Player Level number. </summary>
    public int _pPlayerLevelNumber 
    {
        get
        {
            if (_playerLevelNumber != PLAYER_LEVEL_INIT_VALUE)
            {
                return _playerLevelNumber;
            }
            else
            {
                return 0;
            }
        }
        private set
        {
            // The first assignment rebuilds the caches from level 0 up to the new level. Every
            // later assignment adds only the new level, so the level must rise one step at a time
            // or the skipped levels' rewards are never cached.
            bool isNewValue = _playerLevelNumber == PLAYER_LEVEL_INIT_VALUE;

            _playerLevelNumber = value;

            _pPlayerLevelData.GetPlayerLevelData(_playerLevelNumber - 1);

            PlayerLevel updatePlayerLevel = _pPlayerLevelData.GetPlayerLevelData(_playerLevelNumber);
            // The XP target always comes from the table row of the level just set.
            _totalXPToCompleteLevel = updatePlayerLevel._xp;

            if (isNewValue)
            {
                _standardMergeSlotCount = 0;
                _premiumMergeSlotCount = 0;

                // Inclusive. For example, loading level 3 caches the rewards of levels 0, 1, 2 and
                // 3.
                for (int i=0; i<=_playerLevelNumber; ++i)
                {
                    PlayerLevel player_level = _pPlayerLevelData.GetPlayerLevelData(i);
                    CacheLevelProgress(player_level);
                }
            }
            else
            {
                // Already initialised, so only the current level's progress needs adding to the cached values
                CacheLevelProgress(_pPlayerLevel);
            }
        }
    }

    /// <summary> How much XP has the player earnt of this current level towards next? </summary>
    public int _pXPProgressForLevel
    {
        get { return _xpProgressForLevel; }
    }

    /// <summary> How much XP needs to be earnt for current level to be complete? </summary>
    public int _pTotalXPToCompleteLevel
    {
        get { return _totalXPToCompleteLevel; }
    }

    /// <summary> How many merge slots for all the player has attained. </summary>
    public int _pTotalMergeSlotCount
    {
        get { return _pStandardMergeSlotCount + _pPremiumMergeSlotCount;  }
    }

    /// <summary> How many standard merge slots for all the player has attained. </summary>
    public int _pStandardMergeSlotCount
    {
        get { return _standardMergeSlotCount;  }
    }

    /// <summary> How many premium merge slots for all the player has attained. </summary>
    public int _pPremiumMergeSlotCount
    {
        get { return _premiumMergeSlotCount;  }
    }

    public bool _pIsFeatureUnlocked_Shop
    {
        get { return _isFeatureUnlocked_Shop;  }
    }

    public bool _pIsFeatureUnlocked_FloatingChest
    {
        get { return _isFeatureUnlocked_FloatingChest; }
    }

    public bool _pIsFeatureUnlocked_Spells
    {
        get { return _isFeatureUnlocked_Spells; }
    }

    public bool _pIsFeatureUnlocked_PremiumStore
    {
        get { return _isFeatureUnlocked_PremiumStore; }
    }

    public bool _pIsFeatureUnlocked_GoldFruit
    {
        get { return _isFeatureUnlocked_GoldFruit; }
    }

    public bool _pIsFeatureUnlocked_PremiumSlots
    {
        get { return _isFeatureUnlocked_PremiumSlots; }
    }

    public bool _pIsFeatureUnlocked_24HourChest
    {
        get { return _isFeatureUnlocked_24HourCheat; }
    }

    public bool _pIsFeatureUnlocked_NaturesGift
    {
        get { return _isFeatureUnlocked_NaturesGift; }
    }

    public bool _pIsFeatureUnlocked_Upgrades
    {
        get { return _isFeatureUnlocked_Upgrades; }
    }

    public bool _pIsFeatureUnlocked_Tournaments
    {
        get { return _isFeatureUnlocked_Tournaments; }
    }

    public bool _pIsFeatureUnlocked_TimesAdPresent
    {
        get { return _isFeatureUnlocked_TimesAdPresent; }
    }

    public bool _pIsFeatureUnlocked_Nursery
    {
        get { return _isFeatureUnlocked_Nursery; }
    }

    public bool _pIsFeatureUnlocked_FastGifts
    {
        get { return _isFeatureUnlocked_FastGifts; }
    }

    /// <summary> Data for the current Player Level we're on. </summary>
    public PlayerLevel _pPlayerLevel
    {
        get { return _pPlayerLevelData.GetPlayerLevelData(_pPlayerLevelNumber); }
    }

    /// <summary> Definition of all Player Levels. </summary>
    private PlayerLevelData _pPlayerLevelData
    {
        get { return GameData._pInstance._playerLevelData; }
    }


    /// <summary> How much XP remains to earn for the current level to be complete? </summary>
    private int _pRemainingXPToCompleteLevel
    {
        get { return _totalXPToCompleteLevel - _xpProgressForLevel; }
    }

    /// <summary> How far along are we to completeing the level (normalised)? </summary>
    private float _pNormalisedXPProgress
    {
        get { return ((float)_xpProgressForLevel / (float)_totalXPToCompleteLevel); }
        // Scales by _totalXPToCompleteLevel, so the level must be set first. With a total of 200
        // and a value of 0.25 the progress becomes 50, truncated to an int.
        set { _xpProgressForLevel = (int)(_totalXPToCompleteLevel * value); }
    }


    // -------------------------------------------------------------
    //  MONOBEHAVIOURS
    // -------------------------------------------------------------

    /// <summary> Awake Overriden Function. </summary>
    void Awake()
    {
        // Only the first instance survives and persists across scene loads; later copies destroy
        // themselves.
        if (_instance != null)
        {
            Debug.LogWarning("ControllerPlayerLevel - controller already exists, deleting this duplicate: " + this.gameObject.name);
            GameObject.Destroy(gameObject);
            return;
        }

        GameObject.DontDestroyOnLoad(this.gameObject);
        _instance = this;
    }

    /// Update is called once per frame.
    void Update()
    {
        UpdateDisplaySchedule();
    }

    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    void Start()
    {

    }
    
    /// <summary>
    /// When app goes in and out of pause, record progress.
    /// </summary> 
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            SaveData();
        }
    }

    /// <summary>
    /// When app quits, record progress.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveData();
    }

    // -------------------------------------------------------------
    //  INITIALISATION
    // -------------------------------------------------------------
    void InitialisationProxy.ITarget.OnStartInitialising()
    {
        Debug.Log("ControllerPlayerLevel - Starting Player Level Controller Init");

        // Initialisation finishes synchronously inside this call, so the proxy never waits on this
        // controller.
        _initState = InitialisationState.FINISHED;

        //-- Player Level Feature Flag.
        if (GameData._pInstance._pUsePlayerLevelFeature == false)
        {
            Debug.Log("ControllerPlayerLevel - Player Level feature off");

            //-- Remove any old data.
            if (PlayerPrefs.HasKey(SAVE_KEY_PLAYER_LEVEL))
            {
                Debug.Log("ControllerPlayerLevel - Deleting old data");
                PlayerPrefs.DeleteKey(SAVE_KEY_PLAYER_LEVEL);
                PlayerPrefs.DeleteKey(SAVE_KEY_NORMALISED_XP_PROGRESS);
            }
        }
        else
        {
            //-- Player Level Feature Flag is on, so lets setup the feature.

            //-- Restore Player Level, carry on from where we left off last time.
            if (PlayerPrefs.HasKey(SAVE_KEY_PLAYER_LEVEL))
            {
                Debug.Log("ControllerPlayerLevel - Restoring Player Level data");
                // The level is restored before the progress, because the progress setter needs the
                // new level's XP total.
                _pPlayerLevelNumber = PlayerPrefs.GetInt(SAVE_KEY_PLAYER_LEVEL);
                _pNormalisedXPProgress = PlayerPrefs.GetFloat(SAVE_KEY_NORMALISED_XP_PROGRESS);
            }

            //-- Brand new users, start a brand new empty profile.
            else if (GameBoard._pFirstGame == true) 
            {
                Debug.Log("ControllerPlayerLevel - Brand new user - Set init values");
                _pPlayerLevelNumber = 0;
                _pNormalisedXPProgress = 0.0f;
            }

            //-- Existing user, but fresh save data for the Player Level feature, auto upgrade user.
            else 
            {
                Debug.Log("ControllerPlayerLevel - Existing user, but no Player Level data. Auto-upgrade user");
                // Users who already had play data but no level save start at
                // _pExistingUserStartLevel with zero progress.
                _pPlayerLevelNumber = _pPlayerLevelData._pExistingUserStartLevel;
                _pNormalisedXPProgress = 0.0f;    
            }

            ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.CURRENT_PLAYER_LEVEL, _pPlayerLevelNumber);

            Debug.Log("ControllerPlayerLevel - Player Level On Load: " + _pPlayerLevelNumber.ToString());
            Debug.Log("ControllerPlayerLevel - Player XP On Load: " + _xpProgressForLevel.ToString());

            // Saved straight away so the auto-upgrade or fresh profile persists even if no XP is
            // earned this session.
            SaveData();
            AddDebugMenu();
        }

        Debug.Log("ControllerPlayerLevel - Player Level Controller Init COMPLETE");
    }


    InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
    {
        return _initState;
    }

    /// <summary>
    /// Add XP to this player's Player Level Progress.
    /// </summary>
    /// <param name="xpToAdd">Amount of XP.</param>
    public void AddXP(int xpToAdd)
    {
        // Both the feature flag and the feature permission must allow levelling; otherwise the XP
        // is dropped, not stored.
        if (!GameData._pInstance._pUsePlayerLevelFeature)
        {
            return;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.PLAYER_LEVELING))
        {
            return;
        }

        // Overflow carries into the next level. With a total of 100, progress 70 and 50 added: 30
        // completes the level, then the remaining 20 counts against the new level's total. A level
        // whose total is 0 is passed through with no XP spent.
        while (xpToAdd > 0)
        {
            if (xpToAdd >= _pRemainingXPToCompleteLevel)
            {
                xpToAdd -= _pRemainingXPToCompleteLevel;
                OnLevelUp();
                _xpProgressForLevel = 0;
            }
            else
            {
                _xpProgressForLevel += xpToAdd;
                xpToAdd = 0;
            }
        }

        SaveData();
    }

    /// <summary>
    /// Player has levelled up - Claim and apply their rewards.
    /// </summary>
    public void OnLevelUp()
    {
        if (!GameData._pInstance._pUsePlayerLevelFeature)
        {
            return;
        }

        // Goes through the setter, which adds only this level's slots and unlocks to the caches
        // and loads the new XP total.
        _pPlayerLevelNumber++;

        AnalyticsManager.OnPlayerLevelUp(_pPlayerLevelNumber);

        // The step from level 0 to 1 queues no popup; every later level queues one.
        if (_pPlayerLevelNumber > 1)
        {
            LevelUpDisplayRequest request = new LevelUpDisplayRequest(_pPlayerLevelNumber, _pPlayerLevel);
            _displayQueue.Enqueue(request);
        }



        // Every level gives some gems
        if (_pPlayerLevel._gems > 0)
        {
            ControllerCurrency.GemsAdd((ulong)_pPlayerLevel._gems, eEventReasonCurrencyHardGain.LEVEL_UP_REWARD, eEventCurrencyType.FREE);
        }

        SaveData();
    }

    /// <summary>
    /// Return the level needed the query feature to be unlocked in, or '0' if the feature is never unlocked (this shouldn't happen).
    /// </summary>
    /// <param name="reward"></param>
    /// <returns></returns>
    public int GetLevelForFeatureUnlock(PlayerLevel.eReward reward)
    {
        if (_pPlayerLevelData == null)
        {
            return 0;
        }

        if (_pPlayerLevelData._pPlayerLevelData == null)
        {
            return 0;
        }

        for (int i = 0; i < _pPlayerLevelData._pPlayerLevelData.Count; ++i)
        {
            if (_pPlayerLevelData._pPlayerLevelData[i].HasRewardOfType(reward))
            {
                return i;
            }
        }

        return 0;
    }


    /// <summary>
    /// Merge slots are created when the popup is dequeued, not at level-up, so slots for queued
    /// levels do not exist yet.
    /// </summary>
    private void UpdateMergeSlotsBasedOnNewLevel(PlayerLevel level)
    {
        int totalMergeSlots = level.GetStandardMergeSlotCount() + level.GetPremiumMergeSlotCount();

        if (totalMergeSlots > 0)
        {
            for (int i = 0; i < totalMergeSlots; i++)
            {
                var slot = MergeManager._pInstance.AddNewMergeSlot();
                if (slot != null)
                    MergeManager._pInstance.StoreMergeSlot(slot);
            }
        }
    }


    /// <summary>
    /// Update method, pops up the Screen_LevelUp when we level up. Rather than instantly popping the
    /// screen up, we wait until the player stops touching the screen, and then give them another 1
    /// second or so to let them drop off/finish the merge - Then we show them the LevelUp screen.
    /// </summary>
    private void UpdateDisplaySchedule()
    {
        if (_displayQueue == null)
        {
            return;
        }

        // Each early return below leaves the queue and timer untouched, so the popup waits until
        // every condition holds together.
        if (_displayQueue.Count <= 0)
        {
            return;
        }

        if (GameData._pInstance == null)
        {
            return;
        }

        if (GameFeaturePermissions.CheckPermission(eFeature.PLAYER_LEVELING) == false)
        {
            return;
        }

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (ControllerBoss._pIsBossActive)
        {
            return;
        }

        if (MergeManager._pInstance != null && MergeManager._pInstance._rewardDoubleAds)
        {
            return;
        }

        if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.HOME)
        {
            return;
        }

        if (Facades<ScreenFacade>.Instance == null)
        {
            return;
        }

        if (Screen_LevelUp._pInstance == null)
        {
            return;
        }

        // If the player isn't touching the screen, count down to show the level up screen.
        if (!Input.anyKey && Input.touchCount <= 0)
        {
            _timerShowScreen += Time.deltaTime;
        }
        else
        {
            _timerShowScreen = 0.0f;
        }

        if (_timerShowScreen >= DELAY_SCREEN_SHOW)
        {
            // Peek and then Dequeue use the same request, so the slots match the data handed to
            // the screen.
            UpdateMergeSlotsBasedOnNewLevel(_displayQueue.Peek()._data);
            Screen_LevelUp._pInstance._pNextDisplayData = _displayQueue.Dequeue();

            // This tests the current level, not the queued request's level.
            if (_pPlayerLevelNumber > 1)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_LevelUp._pInstance, null, null);
            }

            _timerShowScreen = 0.0f;
        }
    }

    /// <summary>
    /// Add the merge slots and feature unlocks granted by the given level to the cached values.
    /// </summary>
    /// <param name="playerLevel"></param>
    private void CacheLevelProgress(PlayerLevel playerLevel)
    {
        _standardMergeSlotCount += playerLevel.GetStandardMergeSlotCount();
        _premiumMergeSlotCount += playerLevel.GetPremiumMergeSlotCount();
        _isFeatureUnlocked_Shop |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_SHOP);
        _isFeatureUnlocked_FloatingChest |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_FLOATING_CHEST);
        _isFeatureUnlocked_Spells |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_SPELLS);
        _isFeatureUnlocked_PremiumStore |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_PREMIUM_STORE);
        _isFeatureUnlocked_GoldFruit |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_GOLD_FRUIT);
        _isFeatureUnlocked_24HourCheat |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_24H_TIMED_CHEST);
        _isFeatureUnlocked_NaturesGift |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_NATURES_GIFT);
        _isFeatureUnlocked_Upgrades |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_UPGRADES);
        _isFeatureUnlocked_Tournaments |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_TOURNAMENTS);
        _isFeatureUnlocked_TimesAdPresent |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_FREE_NOMMIE_BOX);
        _isFeatureUnlocked_Nursery |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_NURSERY);
        _isFeatureUnlocked_FastGifts |= playerLevel.HasReward(PlayerLevel.eReward.FEATURE_FAST_GIFTS);
        // Premium slots unlock by level number (6 or above), not by a reward in the table.
        _isFeatureUnlocked_PremiumSlots = _pPlayerLevelNumber >= 6;

        // If player get free nommie box, also unlock ad gifts
        if (_isFeatureUnlocked_TimesAdPresent)
        {
            GameFeaturePermissions.SetPermission(eFeature.AD_GIFTS, true);
        }
    }


    private void SaveData()
    {
        // The level is saved as an int and the progress as a fraction, so if the XP table changes
        // the restored progress scales to the new total.
        if (_playerLevelNumber == PLAYER_LEVEL_INIT_VALUE)
        {
            return;
        }

        PlayerPrefs.SetInt(SAVE_KEY_PLAYER_LEVEL, _pPlayerLevelNumber);
        PlayerPrefs.SetFloat(SAVE_KEY_NORMALISED_XP_PROGRESS, _pNormalisedXPProgress);
        PlayerPrefs.Save();
    }

    // -------------------------------------------------------------
    //  DEBUG

    private void AddDebugMenu()
    {
        MirevexDebugMenu debugMenu = new MirevexDebugMenu("PLAYER LEVEL");
        debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "+1 XP", () => { AddXP(1); }));
        debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "+10 XP", () => { AddXP(10); }));
        debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "+100 XP", () => { AddXP(100); }));
        debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "+1000 XP", () => { AddXP(1000); }));
        debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "+10000 XP", () => { AddXP(10000); }));


        MirevexDebugMenuManager.RegisterRootDebugMenu(debugMenu);
    }
}
