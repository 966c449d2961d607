/*
 * Keeps the player's level progress and several spell and purchase counters in one
 * scene-persistent object that is created on first use. Each value is loaded from PlayerPrefs when
 * the component wakes and written back whenever it changes. Static properties derive the set, the
 * zone, the next boss level and the monster gift levels from the saved level and the highest
 * monster level seen, reading GameData when it exists. Handlers subscribed in Awake count spells
 * and purchases; IncrementLevel and RegisterMonsterLevelSeen report these counts to analytics
 * before resetting them, and IsFreeUpgrade uses the cumulative count to decide when a purchase
 * turns into a free upgrade.
 */
using UnityEngine;
using System.Collections.Generic;
using PrinoLix.Analytics;

public class ControllerLevel : MonoBehaviour
{
    #region DEFINES
    private const string DEBUG_LOG_PREFIX = "ControllerLevel - ";
    private const string NAME_GAME_OBJECT = "ControllerLevel";
    private const string PREFS_KEY_LEVEL = "ZN";
    private const string PREFS_KEY_SPELLS = "CLSUL";
    private const string PREFS_KEY_PURCHASES_FROM_SHOP = "CLPFS";
    private const string PREFS_KEY_PURCHASES_FROM_QUICK = "CLPFQ";
    private const string PREFS_KEY_MONSTER_LEVEL_HIGH = "HM";
    private const string PREFS_KEY_CUMULATIVE_PURCHASES = "CP";
    #endregion
    #region PROPERTIES
    /// <summary>
    /// Any static access creates the object on first use. AddComponent runs Awake immediately, so
    /// the saved values are loaded before this getter returns, and DontDestroyOnLoad keeps the
    /// object across scene loads.
    /// </summary>
    public static ControllerLevel _pInstance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject(NAME_GAME_OBJECT);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ControllerLevel>();
            }
            return _instance;
        }
    }
    public static int _pLevelCurrent
    {
        get
        {
            return _pInstance._level;
        }
    }
    /// <summary>
    /// Levels fall into sets of ten: 1–10 is set 1 and 11–20 is set 2. Level 15 has zone 5, giving
    /// 1 + (15 − 5) / 10 = 2; level 20 has zone 10, giving 1 + 10 / 10 = 2.
    /// </summary>
    public static int _pSetCurrent
    {
        get
        {
            if (_pLevelCurrent < 10)
                return 1;
            return 1 + ((_pLevelCurrent - _pZoneCurrent)/10);         
        }
    }
    /// <summary>
    /// Position 1–10 within the set. A multiple of ten maps to 10 rather than 0, so level 20 is
    /// zone 10 and level 21 is zone 1.
    /// </summary>
    public static int _pZoneCurrent
    {
        get
        {
            int result = _pLevelCurrent % 10;
            if(result == 0)
                return 10;
            return result;         
        }
    }
    public static int _pHighestMonsterIndexSeen
    {
        get
        {
            return _pInstance._highestMonsterLevel;
        }
        set
        {
            _pInstance._highestMonsterLevel = value;
        }
        
    }
    /// <summary>
    /// Returns level 1 when GameData is absent; otherwise GameData maps the highest monster level
    /// seen to a gift level.
    /// </summary>
    public static int _pMonsterLevelGiftRegular
    {
        get
        {
            if(GameData._pInstance == null)
                return 1;
            return GameData._pInstance.GetFreeGiftLevelBasedOffMonsterLevel(_pInstance._highestMonsterLevel);
        }
    }
    public static int _pMonsterLevelGiftPurchase
    {
        get
        {
            if (GameData._pInstance == null)
                return 1;
            return GameData._pInstance.GetQuickBuyLevelBasedOffMonsterLevel(_pInstance._highestMonsterLevel);
        }
    }
    /// <summary>
    /// Random.Range with int arguments excludes its upper bound, hence the + 1 that lets the
    /// configured maximum be drawn. The result is capped at the highest level seen: a regular gift
    /// of 5 plus a roll of 2, with 6 as the highest seen, gives 6.
    /// </summary>
    public static int _pMonsterLevelGiftChest
    {
        get
        {
            if (GameData._pInstance == null)
                return _pMonsterLevelGiftRegular;
            return Mathf.Min(_pHighestMonsterIndexSeen, _pMonsterLevelGiftRegular + Random.Range(GameData._pInstance._chestCrateMonsterLevelFromFreeGiftLevelMin, GameData._pInstance._chestCrateMonsterLevelFromFreeGiftLevelMax + 1));
        }
    }
    /// <summary>
    /// The last level of the current set: level 15 is in set 2, so the next boss is level 20.
    /// </summary>
    public static int _pNextBossLevel
    {
        get
        {
            return _pSetCurrent * 10;
        }

    } 
    public int _pCumulativePurchases
    {
        get { return _cumulativePurchases; }
        set { _cumulativePurchases = value; } 
    }
    #endregion
    #region MEMBERS

    private static ControllerLevel _instance;

    [Header("DEBUG VARS")] 
    public bool _debugRender;

    private int _level;
    private int _numSpellsCastThisLevel;
    /// <summary>
    /// Purchases made since the last new high monster level; RegisterMonsterLevelSeen reports their
    /// sum and then zeroes both counters.
    /// </summary>
    private int _numShopPurchasesSinceMonsterFound;
    private int _numQuickPurchasesSinceMonsterFound;
    private int _highestMonsterLevel;
    private int _cumulativePurchases;

    public static System.Action<int> _OnLeveledUp;
    public static System.Action<int, bool> _OnNewMonsterLevelHigh;

    #endregion
    #region MONOBEHAVIOUR_METHODS
    /// <summary>
    /// Each value is read from PlayerPrefs when present; otherwise the level defaults to 1 and
    /// every counter to 0. OnDestroy removes the subscriptions made here.
    /// </summary>
    private void Awake()
    {
        
        if (PlayerPrefs.HasKey(PREFS_KEY_LEVEL))
        {
            _level = PlayerPrefs.GetInt(PREFS_KEY_LEVEL);
        }
        else
        {
            _level = 1;
        }
        if(PlayerPrefs.HasKey(PREFS_KEY_SPELLS))
        {
            _numSpellsCastThisLevel = PlayerPrefs.GetInt(PREFS_KEY_SPELLS);
        }
        else
        {
            _numSpellsCastThisLevel = 0;
        }

        if(PlayerPrefs.HasKey(PREFS_KEY_PURCHASES_FROM_SHOP))
        {
            _numShopPurchasesSinceMonsterFound = PlayerPrefs.GetInt(PREFS_KEY_PURCHASES_FROM_SHOP);
        }
        else
        {
            _numShopPurchasesSinceMonsterFound = 0;
        }
        if (PlayerPrefs.HasKey(PREFS_KEY_PURCHASES_FROM_QUICK))
        {
            _numQuickPurchasesSinceMonsterFound = PlayerPrefs.GetInt(PREFS_KEY_PURCHASES_FROM_QUICK);
        }
        else
        {
            _numQuickPurchasesSinceMonsterFound = 0;
        }

        if (PlayerPrefs.HasKey(PREFS_KEY_MONSTER_LEVEL_HIGH))
        {
            _highestMonsterLevel = PlayerPrefs.GetInt(PREFS_KEY_MONSTER_LEVEL_HIGH);
        }
        else
        {
            _highestMonsterLevel = 0;
        }

        if (PlayerPrefs.HasKey(PREFS_KEY_CUMULATIVE_PURCHASES))
        {
            _cumulativePurchases = PlayerPrefs.GetInt(PREFS_KEY_CUMULATIVE_PURCHASES);
        }
        else 
        {
            _cumulativePurchases = 0;
        }

        

        SpellBase._OnCastAny += OnSpellCastAny;
        ShopSlot._OnNomShopPurchaseAny += OnNomShopPurchasedAny;
        MergeManager._OnQuickPurchaseMade += OnNomQuickPurchasedAny;
    }
    private void Start()
    {

    }
    private void Update()
    {

    }
    private void OnDestroy()
    {
        SpellBase._OnCastAny -= OnSpellCastAny;
        ShopSlot._OnNomShopPurchaseAny -= OnNomShopPurchasedAny;
        MergeManager._OnQuickPurchaseMade -= OnNomQuickPurchasedAny;
    }
    #endregion
    #region CUSTOM_METHODS
    /// <summary>
    /// The level number and the boss flag are read before the increment so that the analytics event
    /// describes the level just finished. The spell count is reset only after it has been reported.
    /// </summary>
    public void IncrementLevel()
    {
        //Save old info
        int levelBeforeIncrement = _level;
        bool isBonusLevel = ControllerBoss._pIsBossLevel;

        ++_level;
        PlayerPrefs.SetInt(PREFS_KEY_LEVEL, _level);
        if (_OnLeveledUp != null) { _OnLeveledUp(_level); }
        ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.LEVELS_COMPLETED, levelBeforeIncrement);

        if (PrinoLix.Analytics.AnalyticsFacade._pInstance != null)
        {
            Dictionary<string, object> newProps = new Dictionary<string, object>();
            newProps["level"] = levelBeforeIncrement;
            newProps["superpowers_used"] = _numSpellsCastThisLevel;
            newProps["bonus_level"] = isBonusLevel ? 1 : 0;
            AnalyticsFacade._pInstance.CustomEvent("GAME_LEVEL_COMPLETED", newProps);
        }

        _numSpellsCastThisLevel = 0;
        PlayerPrefs.SetInt(PREFS_KEY_SPELLS, _numSpellsCastThisLevel);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Replaces the level directly, with no analytics. The spell count is reset and saved before
    /// listeners are told the new level.
    /// </summary>
    public void SetLevel(int level)
    {
        //Reset info
        _level = level;
        PlayerPrefs.SetInt(PREFS_KEY_LEVEL, _level);
        _numSpellsCastThisLevel = 0;
        PlayerPrefs.SetInt(PREFS_KEY_SPELLS, _numSpellsCastThisLevel);
        PlayerPrefs.Save();

        if (_OnLeveledUp != null) { _OnLeveledUp(_level); }
    }

    /// <summary>
    /// Only a strictly higher level counts; an equal or lower level returns without effect.
    /// Listeners and analytics receive the new level and the purchase total before both counters
    /// are zeroed, so the total covers exactly the purchases between the two discoveries.
    /// </summary>
    public void RegisterMonsterLevelSeen(int level)
    {
        if(_highestMonsterLevel >= level)
            return;

        if (_OnNewMonsterLevelHigh != null)
            _OnNewMonsterLevelHigh(level, true);

        AnalyticsManager.OnNomDiscovered(level, _numShopPurchasesSinceMonsterFound + _numQuickPurchasesSinceMonsterFound);

        _highestMonsterLevel = level;
        _numShopPurchasesSinceMonsterFound = 0;
        _numQuickPurchasesSinceMonsterFound = 0;
        PlayerPrefs.SetInt(PREFS_KEY_MONSTER_LEVEL_HIGH, _highestMonsterLevel);
        PlayerPrefs.SetInt(PREFS_KEY_PURCHASES_FROM_SHOP, _numShopPurchasesSinceMonsterFound);
        PlayerPrefs.SetInt(PREFS_KEY_PURCHASES_FROM_QUICK, _numQuickPurchasesSinceMonsterFound);
        PlayerPrefs.Save();
    }

    private void OnSpellCastAny()
    {        
        ++_numSpellsCastThisLevel;
        PlayerPrefs.SetInt(PREFS_KEY_SPELLS, _numSpellsCastThisLevel);
        PlayerPrefs.Save();        
    }

    /// <summary>
    /// Shop and quick purchases each increment their own counter and then the shared cumulative
    /// counter. The single PlayerPrefs.Save in OnNomPurchasedAny writes out both changes.
    /// </summary>
    private void OnNomShopPurchasedAny(int level)
    {
        ++_numShopPurchasesSinceMonsterFound;
        PlayerPrefs.SetInt(PREFS_KEY_PURCHASES_FROM_SHOP, _numShopPurchasesSinceMonsterFound);
        OnNomPurchasedAny();
    }
    private void OnNomQuickPurchasedAny()
    {
        ++_numQuickPurchasesSinceMonsterFound;
        PlayerPrefs.SetInt(PREFS_KEY_PURCHASES_FROM_QUICK, _numQuickPurchasesSinceMonsterFound);
        OnNomPurchasedAny();
    }
    private void OnNomPurchasedAny()
    {
        ++_cumulativePurchases;
        PlayerPrefs.SetInt(PREFS_KEY_CUMULATIVE_PURCHASES, _cumulativePurchases);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns true when the feature is enabled, this purchase reaches the threshold, the level is
    /// at least four below the highest level seen, the purchase is neither a gem nor a dust
    /// purchase, and the coins cover the price. The + 1 counts the current purchase, so with a
    /// threshold of 10 the tenth purchase qualifies. With 12 as the highest seen, level 9 is
    /// refused and level 8 is allowed.
    /// </summary>
    public static bool IsFreeUpgrade(int level, ShopSlot.eShopSlotState purchaseType)
    {
        if (GameData._pInstance == null)
            return false;

        if (GameData._pInstance._pFreeUpgradeEnabled == false)
            return false;
        int threshold = GameData._pInstance._pFreeUpgradePurchaseAmount;
        if (_pInstance._cumulativePurchases + 1 >= threshold)
        {
            if (level >= _pHighestMonsterIndexSeen - 3)
                return false;

            if (purchaseType == ShopSlot.eShopSlotState.GEM_PURCHASE)
                return false;
            if (purchaseType == ShopSlot.eShopSlotState.DUST_PURCHASE)
                return false;
            if (MergeManager._pInstance == null)
                return false;
            double price = MergeManager._pInstance.GetPurchaseCost(level);
            // A shortfall in coins is reported to analytics and blocks the free upgrade, and the
            // counter is left unchanged.
            if (ControllerCurrency._pCoins < price)
            {
                AnalyticsManager.OnCoinsLacking(price, eEventReasonCurrencySoftSpend.UPGRADES);

                return false;
            }
            // The popup is shown and the counter reset only when the screen exists, but true is
            // returned in both cases. Memory holds -1 while PlayerPrefs holds 0, so one more
            // OnNomPurchasedAny brings both to 0.
            if(Screen_FreeUpgrade._pInstance != null)
            {
                Screen_FreeUpgrade._pInstance._pCurrentNommieLevel = level;
                Screen_FreeUpgrade._pInstance._pPurchaseType = purchaseType;
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_FreeUpgrade._pInstance);
                _pInstance._cumulativePurchases = -1;
                PlayerPrefs.SetInt(PREFS_KEY_CUMULATIVE_PURCHASES, 0);
                PlayerPrefs.Save();
            }                
            return true;
        }

        return false;
    }
    #endregion
    #region GETTERS_AND_SETTERS
    #endregion
}
