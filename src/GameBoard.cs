/*
 * Keeps one board object alive across scene loads. In Awake it loads a set of integer counters
 * from PlayerPrefs, and each property setter writes its value back on every change. On the first
 * run Awake writes the first-game key and zeroes the counters, then subscribes
 * ShowUnlockedMonsterScreen to ControllerLevel's new-high event. OnTreasureChestOpened counts the
 * chest, grants the reward through the currency or merge code, and raises _OnChestOpened. ResetAll
 * clears the stats, tears down waves and enemies, and builds a fresh first level. A shop video
 * timestamp is kept as a string field that is mirrored to PlayerPrefs.
 */
using System;
using UnityEngine;

public class GameBoard : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "GameBoard - ";

    /// <summary>
    /// Each saved counter has its own key. FG is only tested for existence here, and its stored
    /// value is not read.
    /// </summary>
    private const string PREFS_KEY_FIRST_GAME        = "FG";
    private const string PREFS_KEY_CHESTS_OPENED     = "CH";
    private const string PREFS_KEY_SLOTS             = "SL";
    private const string PREFS_KEY_ENEMIES_KILLED    = "EK";
    private const string PREFS_KEY_BOSSES_KILLED     = "BK";
    private const string PREFS_KEY_ADS_WATCHED       = "AW";
    private const string PREFS_KEY_SHOPVIDEOTIME     = "SVT";


    private readonly Color DEBUG_COLOUR_BOARD_GAMEPLAY_AREA = new Color(0.8f, 1.0f, 0.8f, 0.3f);

    public bool _debugRenderInfo = false;

    private long    _coins;
    private int     _gems;

    // Player prefs, these values are all saved
    private int  _chestsOpened;
    private int  _premiumSlotsUnlocked;
    private int  _enemiesKilled;
    private int  _bossesKilled;
    private int  _adsWatched;

    private bool _firstUpdate;

    private string _shopVideoTime;  //save when user last completed a video panel for shop

    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy, so _pInstance is null before that Awake
    /// runs and after the owner is destroyed.
    /// </summary>
    private static GameBoard _instance;
    public  static GameBoard _pInstance     { get { return _instance; } }

    /// <summary>
    /// These static events are invoked only after a null check, and their subscribers are not tied
    /// to any instance.
    /// </summary>
    public static Action _OnChestOpened;
    public static Action _OnAddWatched;

    /// <summary>
    /// The setter saves on every write, so an increment such as += 1 is persisted at once. It is
    /// private, so only this class changes the count.
    /// </summary>
    public int _pChestsOpened
    {
        get { return _chestsOpened; }
        private set
        {
            _chestsOpened = value;
            PlayerPrefs.SetInt(PREFS_KEY_CHESTS_OPENED, _chestsOpened);
        }
    }

    /// <summary>
    /// Reads and writes _enemiesKilled under the EK key.
    /// </summary>
    public int _pFruitsEaten
    {
        get { return _enemiesKilled; }
        set
        {
            _enemiesKilled = value;
            PlayerPrefs.SetInt(PREFS_KEY_ENEMIES_KILLED, _enemiesKilled);
        }
    }

     public int _pBossesKilled
    {
        get { return _bossesKilled; }
        set
        {
            _bossesKilled = value;
            PlayerPrefs.SetInt(PREFS_KEY_BOSSES_KILLED, _bossesKilled);
        }
    }

     public int _pAdsWatched
    {
        get { return _adsWatched; }
        set
        {
            // Notifies only when the count rises: 3 to 4 fires _OnAddWatched, while setting it
            // back to 0 does not.
            bool notify = _adsWatched < value;

            _adsWatched = value;
            PlayerPrefs.SetInt(PREFS_KEY_ADS_WATCHED, _adsWatched);

            if( notify && _OnAddWatched != null)
                _OnAddWatched();
        }
    }

    public int _pPremiumSlotsUnlocked
    {
        get { return _premiumSlotsUnlocked; }
        private set
        {
            _premiumSlotsUnlocked = value;
            PlayerPrefs.SetInt(PREFS_KEY_SLOTS, _premiumSlotsUnlocked);
        }
    }

    /// <summary>
    /// Static and read straight from PlayerPrefs, so it works without an instance. It stays true
    /// until SetPlayerPrefsFirstGame writes the key.
    /// </summary>
    public static bool _pFirstGame { get { return !PlayerPrefs.HasKey(PREFS_KEY_FIRST_GAME); } }



    void Start()
    {

    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A second copy destroys itself and returns before loading, so it neither overwrites
            // state nor subscribes a second handler.
            Debug.LogWarning("GameBoard - instance is already assigned, we should not have more than one of these objects");
            Destroy(gameObject);
            return;
        }
        // Set up unlocks/player saved preferences
        _premiumSlotsUnlocked   = PlayerPrefs.HasKey(PREFS_KEY_SLOTS) ? PlayerPrefs.GetInt(PREFS_KEY_SLOTS) : 0;
        // A missing key defaults to 0. The backing fields are set directly, so loading neither
        // writes back nor fires _OnAddWatched.
        _chestsOpened           = PlayerPrefs.HasKey(PREFS_KEY_CHESTS_OPENED) ? PlayerPrefs.GetInt(PREFS_KEY_CHESTS_OPENED) : 0;
        _enemiesKilled          = PlayerPrefs.HasKey(PREFS_KEY_ENEMIES_KILLED) ? PlayerPrefs.GetInt(PREFS_KEY_ENEMIES_KILLED) : 0;
        _bossesKilled           = PlayerPrefs.HasKey(PREFS_KEY_BOSSES_KILLED) ? PlayerPrefs.GetInt(PREFS_KEY_BOSSES_KILLED) : 0;
        _adsWatched             = PlayerPrefs.HasKey(PREFS_KEY_ADS_WATCHED) ? PlayerPrefs.GetInt(PREFS_KEY_ADS_WATCHED) : 0;
        LoadShopVideoTime();

        // On the first run this writes the key and ResetStats saves every counter as 0, after
        // which _pFirstGame is false.
        if (_pFirstGame)
            SetPlayerPrefsFirstGame();

        _firstUpdate = true;

        ControllerLevel._OnNewMonsterLevelHigh += ShowUnlockedMonsterScreen;

        MelsaliaAnalyticsGlobals.OnBeginGameplay();
    }

    void Update()
    {
        if (_firstUpdate)
        {          
            _firstUpdate = false;
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the singleton and calls OnEndGameplay, so a
        // destroyed duplicate skips both.
        if (_instance == this)
        {
            _instance = null;
            MelsaliaAnalyticsGlobals.OnEndGameplay();
        }
    }

    public void IncrementPremiumSlotsUnlocked()
    {
        // Goes through the private setter, so the new count is saved immediately.
        _pPremiumSlotsUnlocked += 1;
    }

    public void SetPlayerPrefsFirstGame()
    {
        PlayerPrefs.SetInt(PREFS_KEY_FIRST_GAME, 1);
        ResetStats();
    }

    public void ResetAll()
    {
        // Waves are shut down and enemies returned before the level is set to 1 and monster level
        // 0 is registered. Only after that is a new level set up at the origin.
        ResetStats();

        // free all enemies
        if (ControllerWaves._pInstance != null)
            ControllerWaves._pInstance.ShutDownLevel(true);
        ActorDataEnemy.ReturnAllEnemies();

        ControllerLevel._pInstance.SetLevel(1);
        ControllerLevel._pInstance.RegisterMonsterLevelSeen(0);

        if(ControllerWaves._pInstance != null)
            ControllerWaves._pInstance.SetUpNewLevel(Vector3.zero, true, true);
    }

    public void ResetStats()
    {
        // Each assignment saves through its setter. Setting _pAdsWatched to 0 fires no
        // notification unless the stored count was negative.
        _pChestsOpened          = 0;
        _pPremiumSlotsUnlocked  = 0;
        _pFruitsEaten           = 0;
        _pBossesKilled          = 0;
        _pAdsWatched            = 0;
    }

    private void LoadShopVideoTime()
    {        
        // Holds an empty string until a time has been saved.
        _shopVideoTime = PlayerPrefs.GetString(PREFS_KEY_SHOPVIDEOTIME, string.Empty);
    }

    private void SaveShopVideoTime()
    {
        PlayerPrefs.SetString(PREFS_KEY_SHOPVIDEOTIME,_shopVideoTime);
    }

    public void UpdateShopVideoTime()
    {
        // GetShopVideoTime returns this value's ToString text, so callers must parse it
        // themselves.
        var curNow = PrinoLix.InternetTime._pFallbackNow;
        // The field is set here; PlayerPrefs is written by SaveShopVideoTime.
        _shopVideoTime = (curNow).ToString();
        SaveShopVideoTime();
    }

    public string GetShopVideoTime()
    {
        return _shopVideoTime;
    }
    
    public void OnTreasureChestOpened(GameDefines.eChestRewards type, 
                                        bool largeReward,
                                        eEventReasonNomCreate purchaseMethod1, 
                                        eEventCurrencyType purchaseMethod2)
    {
        Debug.Log("GameBoard - OnTreasureChestOpened");
        // The chest is counted and saved before any reward is given, whatever its type.
        _pChestsOpened += 1;

        switch (type)
        {
            case GameDefines.eChestRewards.COINS:
                // Without GameData, each type falls back to a fixed amount: 1000 coins, 100 dust,
                // 5 gems or 4 crates. Dust, gems and crates cast the looked-up value to ulong.
                double coins =  GameData._pInstance == null ?  1000 : GameData._pInstance.GetChestRewardValue(GameDefines.eChestRewards.COINS, largeReward);
                Debug.Log("GameBoard - Give Coins: " + coins);
                ControllerCurrency.CoinsAdd(coins,eEventReasonCurrencySoftGain.FLOATING_CHEST,purchaseMethod2);  
                break;
            case GameDefines.eChestRewards.DUST:
                ulong dust = GameData._pInstance == null ? 100 : (ulong)GameData._pInstance.GetChestRewardValue(GameDefines.eChestRewards.DUST, largeReward);
                Debug.Log("GameBoard - Give Dust: " + dust);
                ControllerCurrency.DustsAdd(dust,eEventReasonCurrencySoftGain.FLOATING_CHEST,purchaseMethod2); 
                break;
            case GameDefines.eChestRewards.GEMS:
                ulong gems = GameData._pInstance == null ? 5 : (ulong)GameData._pInstance.GetChestRewardValue(GameDefines.eChestRewards.GEMS, largeReward);
                Debug.Log("GameBoard - Give Gem: " + gems);
                ControllerCurrency.GemsAdd(gems,eEventReasonCurrencyHardGain.FLOATING_CHEST, purchaseMethod2); 
                break;
            case GameDefines.eChestRewards.CRATES:
                ulong numCrates = GameData._pInstance == null ? 4 : (ulong)GameData._pInstance.GetChestRewardValue(GameDefines.eChestRewards.CRATES, largeReward);
                Debug.Log("GameBoard - Give Crates: " + numCrates);
                // Crates are granted only when MergeManager exists, but the chest is still counted
                // and the event still fires. largeReward chooses the LARGE or SMALL gift type.
                if (MergeManager._pInstance != null)
                    MergeManager._pInstance.GiveCrates((int)numCrates, (largeReward ? MergeSlot.eGiftType.LARGE : MergeSlot.eGiftType.SMALL), purchaseMethod1,eEventPlacementNewNom.CHEST); 
                break;
        }

        // Raised after the switch for every type, including one with no matching case.
        if (_OnChestOpened != null)
            _OnChestOpened();
    }

    public void ShowUnlockedMonsterScreen(int level,bool allowTap = true)
    {
        // Does nothing when the popup instance is absent. Level and tap flag are set before
        // showing, so the popup can read them.
        if (ScreenNommieDiscovered._pInstance != null)
        {
            ScreenNommieDiscovered._pInstance._pLevel = level;
            ScreenNommieDiscovered._pInstance._pAllowTap = allowTap;
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenNommieDiscovered._pInstance, null, null);
        }
    }
}
