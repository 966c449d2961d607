/*
 * Runs the spell system as a lazily created singleton that survives scene loads. Awake builds one
 * SpellBase per registered spell from its blueprint name, restores the saved cast counts and
 * cooldowns, and Update ticks every spell each frame. Callers use the static methods, which check
 * that the spell exists and that the tutorial allows it before passing the call to the spell
 * instance to cast, query, buy with gems or unlock. Cast counts are saved to PlayerPrefs after
 * every cast. On pause or quit, each timed spell's remaining cooldown is saved with a timestamp,
 * and on the next start or resume the elapsed time is taken off. Scene-change events block casting
 * and call each spell's RemoveFromScene.
 */
using PrinoLix;
using PrinoLix.Ads;
using DataBlueprints;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//
//	Controls the spells (blueprinted)
//
public class ControllerSpells : MonoBehaviour
{
    public enum eSpells
    {
        FIRE_BALL,

        BEZERKER_MODE,

        FREEZE,

        DOUBLE_COINS,

        SPAWN_RATE,

        SCALE_ENEMIES,

        WHIRL_WIND,

        FRUIT_POP,

        MAGICIAN,

        CATS_SPEED,

        HARVEST_TIME,

        FRUIT_PARTY,

        KINGS_GIFT,

        /// <summary>
        /// NUM_SPELLS equals the number of real spells (13) and bounds loops over the enum; NONE
        /// shares that value, and _pDraggedSpell returns it when nothing is being dragged.
        /// </summary>
        NUM_SPELLS,
        NONE = NUM_SPELLS,
    }

    private const string DEBUG_LOG_PREFIX = "ControllerSpells - ";
    private const string NAME_GAME_OBJECT = "ControllerSpells";

    private const string SAVE_KEY_LAST_TIME = "CS_LD";
    private const string SAVE_KEY_SPELLS_CAST = "CS_SC";
    private const string SAVE_KEY_BEZERKER_MODE_DURATION = "CS_BM";
    /// <summary>
    /// Prefix for the per-spell cooldown keys; concatenating an enum value appends its name, so
    /// SPAWN_RATE is saved under SP_LST_SPAWN_RATE.
    /// </summary>
    private const string SAVE_KEY_SPELL_COOLDOWN_TIMER = "SP_LST_";
    
    private static ControllerSpells _instance;
    /// <summary>
    /// Set through _pDraggedSpellSlot while the player drags a spell; null means no drag is in
    /// progress.
    /// </summary>
    private static SpellSlot        _draggedSpellSlot;

    private Dictionary<eSpells, SpellBase>                  _spells;
    /// <summary>
    /// Lifetime cast totals per spell, kept in PlayerPrefs as one string under
    /// SAVE_KEY_SPELLS_CAST.
    /// </summary>
    private Dictionary<eSpells, int>                        _spellCastCount     = new Dictionary<eSpells, int>();

    /// <summary>
    /// True from the moment a scene change is chosen until it completes, through the handlers added
    /// in Awake.
    /// </summary>
    private bool    _spellCastIsBlocked;
    private bool    _isPausingForAd;

    public static Action<eSpells>          _OnSpellPurchasedAny;
    public static Action<eSpells>          _OnSpellCastAny;
    public static Action                   _OnSpellEnd;


    /// <summary>
    /// SetUpSpellInstances indexes this with (int)eSpells, so entries must stay in enum order, one
    /// per real spell.
    /// </summary>
    public readonly string[] SPELL_BP_NAMES = new string[] {
      "SpellFireBall"
    , "SpellBezerker"
    , "SpellFreeze"
    , "Spellx2Coins"
    , "SpellSpawnRate"
    , "SpellScaleEnemies"
    , "SpellWhirlwind"
    , "SpellFruitPop"
    , "SpellMagician"
    , "SpellCatsSpeed"
    , "SpellHarvestTime"
    , "SpellFruitParty"
    , "SpellKingsGift"
    };

    /// <summary>
    /// Spells whose remaining cooldown is written at session end and restored at session start.
    /// </summary>
    public readonly eSpells[] _timedSpells = new eSpells[] {
        eSpells.SPAWN_RATE
      , eSpells.SCALE_ENEMIES
      , eSpells.WHIRL_WIND
      , eSpells.FRUIT_POP
      , eSpells.FRUIT_PARTY
      , eSpells.HARVEST_TIME
      , eSpells.KINGS_GIFT
      , eSpells.MAGICIAN
      , eSpells.BEZERKER_MODE
};


    public static ControllerSpells _pInstance
    {
        get
        {
            if (_instance == null)
            {
                // AddComponent runs Awake at once, so the spells are built and the saved state is
                // loaded before the first caller gets the instance.
                GameObject newObject = new GameObject(NAME_GAME_OBJECT);
                DontDestroyOnLoad(newObject);
                _instance = newObject.AddComponent<ControllerSpells>();
            }

            return _instance;
        }
    }

    public static bool             _pUserDraggingSpell
    {
        get
        {
            return _draggedSpellSlot != null;
        }
    }

    public static eSpells           _pDraggedSpell
    {
        get
        {
            if (!_pUserDraggingSpell) { return eSpells.NUM_SPELLS; }

            return _draggedSpellSlot._pSpellType;
        }
    }

    public static SpellSlot         _pDraggedSpellSlot
    {
        get
        {
            return _draggedSpellSlot;
        }
        set
        {
            _draggedSpellSlot = value;
        }
    }

    public bool                     _pSpellCastIsBlocked
    {
        get
        {
            // CastSpell does not read this flag; callers must check it themselves before casting.
            if (_spellCastIsBlocked || ControllerBoss._pIsBossSummoned) { return true; }

            return false;
        }
    }

    public static bool CanSpellBeCast( eSpells spell )
    {
        // Each static query repeats these three guards, so a spell with no entry in _spells counts
        // as absent: it cannot be cast, IsSpellLocked reports it locked and its price reads 0.
        if (_pInstance._spells == null) { return false; }
        if (!_pInstance._spells.ContainsKey(spell)) { return false; }
        if (_pInstance._spells[spell] == null) { return false; }
        // While the tutorial runs, only spells it allows can be cast.
        if (ControllerFtue._pFtueActive && !ControllerFtue._pInstance.AllowsSpellUse(spell)) { return false; }
        return _pInstance._spells[spell]._pCanBeCast;
    }

    public static bool IsSpellTimed(eSpells spell)
    {
        if (_pInstance._spells == null) { return false; }
        if (!_pInstance._spells.ContainsKey(spell)) { return false; }
        if (_pInstance._spells[spell] == null) { return false; }
        return _pInstance._spells[spell]._pHasDuration;
    }

    public static bool IsSpellActive(eSpells spell)
    {
        if (_pInstance._spells == null) { return false; }
        if (!_pInstance._spells.ContainsKey(spell)) { return false; }
        if (_pInstance._spells[spell] == null) { return false; }
        return _pInstance._spells[spell]._pIsActive;
    }

    public static void CastSpell( eSpells spell, object[] data )
    {
        if (_pInstance._spells == null) { return; }
        if (!_pInstance._spells.ContainsKey(spell)) { return; }
        if (_pInstance._spells[spell] == null) { return; }
        if (ControllerFtue._pFtueActive && !ControllerFtue._pInstance.AllowsSpellUse(spell)) { return; }

        //-  Bezerk can be cast as it has the ability to add time to it while running
        if (spell == eSpells.BEZERKER_MODE)
        {
            _pInstance._spells[spell].Cast(data);
        }
        else if (_pInstance._spells[spell]._pCanBeCast)
        {
            // Every spell except BEZERKER_MODE is cast only when its own cooldown allows it.
            _pInstance._spells[spell].Cast(data);
        }

        // Listeners are told after the spell's Cast runs, and IncreaseSpellCastCount rewrites the
        // whole saved count string on every cast.
        if (_OnSpellCastAny != null) { _OnSpellCastAny(spell); }
        _pInstance.IncreaseSpellCastCount(spell, 1);

        //-  Coins are a special case as it falls unto the banner pop up, not directly used in the game scene itself
        if (spell == eSpells.DOUBLE_COINS)
        {
            // The banner opens as an overlay only if it is not already showing; it is switched to
            // the coins layout in either case.
            if (ScreenRewardBanner._pInstance != null)
            {
                if (!ScreenRewardBanner._pInstance._pIsShowing)
                {
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenRewardBanner._pInstance);
                }

                ScreenRewardBanner._pInstance.SetupRewardBanner(ScreenRewardBanner.eBannerType.COINS);
            }
        }
    }

    public static SpellBase GetSpellInstance(eSpells spell)
    {
        if (_pInstance._spells == null) { return null; }
        if (!_pInstance._spells.ContainsKey(spell)) { return null; }
        return _pInstance._spells[spell];
    }

    public static bool IsSpellLocked( eSpells spell )
    {
        // A spell missing from _spells reports as locked.
        if (_pInstance._spells == null) { return true; }
        if (!_pInstance._spells.ContainsKey(spell)) { return true; }
        if (_pInstance._spells[spell] == null) { return true; }
        return _pInstance._spells[spell]._pIsLocked;
    }

    public static int SpellPurchasePrice(eSpells spell)
    {
        if (_pInstance._spells == null) { return 0; }
        if (!_pInstance._spells.ContainsKey(spell)) { return 0; }
        if (_pInstance._spells[spell] == null) { return 0; }
        return _pInstance._spells[spell]._pCost;
    }


    public static bool CanAffordSpell( eSpells spell )
    {
        if (_pInstance._spells == null) { return false; }
        if (!_pInstance._spells.ContainsKey(spell)) { return false; }
        if (_pInstance._spells[spell] == null) { return false; }
        // An unlocked spell is always affordable; otherwise the gem balance must cover the cost,
        // so cost 50 with 49 gems gives false.
        if (!_pInstance._spells[spell]._pIsLocked) { return true; }

        return ControllerCurrency._pGems >= (ulong)_pInstance._spells[spell]._pCost;
    }

    public static bool PurchaseSpell(eSpells spell, bool forFree = false)
    {
        // A free purchase skips the gem check. When not free, a spell missing from _spells also
        // fails CanAffordSpell and ends up in this failure branch.
        if (!forFree && !CanAffordSpell(spell))
        {
            AnalyticsManager.OnGemsLacking(SpellPurchasePrice(spell), eEventReasonCurrencyHardSpend.SPELLS);

            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0f, null, null);

            // The premium shop opens only if that feature is permitted and the screen exists.
            if ((GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM)) && (Screen_PremiumShop._pInstance != null))
            {
                if (Screen_PremiumShop._OnSnapToElementIndex != null)
                {
                    Screen_PremiumShop._OnSnapToElementIndex(1); // the gem purchases, as SpellSlot snaps to
                }


                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            }

            return false;
        }

        if (_pInstance._spells == null) { return false; }
        if (!_pInstance._spells.ContainsKey(spell)) { return false; }
        if (_pInstance._spells[spell] == null) { return false; }
        // This tutorial check comes after the affordability branch, so an affordable purchase that
        // the tutorial blocks returns false with no fail sound and no shop.
        if (ControllerFtue._pFtueActive && !ControllerFtue._pInstance.AllowsSpellPurchase(spell)) { return false; }

        // Only paid purchases remove gems and fire the analytics and _OnSpellPurchasedAny; free
        // ones still play the success sound and unlock.
        if (!forFree)
        {
            //- Apply gems
            ControllerCurrency.GemsRemove((ulong)_pInstance._spells[spell]._pCost, eEventReasonCurrencyHardSpend.SPELLS);

            AnalyticsManager.OnUnlockSpell(spell);

            if (_OnSpellPurchasedAny != null) { _OnSpellPurchasedAny(spell); }
        }

        SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0f, null, null);
        // Unlock writes the spell's PlayerPrefs key, so the unlock lasts across sessions.
        _pInstance._spells[spell].Unlock();

        return true;
    }

    public static int GetActiveSpellCount()
    {
        // Reads _instance rather than _pInstance, so counting never creates the controller; with
        // none present the result is 0.
        if (_instance == null) { return 0; }

        int activeCount = 0;

        foreach(KeyValuePair<eSpells, SpellBase> pair in _instance._spells)
        {
            if(pair.Value != null)
            {
                if (pair.Value._pIsActive)
                {
                    activeCount++;
                }
            }
        }

        return activeCount;
    }


    private void Awake()
    {
        // Two handlers are added to the scene-change-chosen event: this one calls RemoveFromScene
        // on every spell, and the next one blocks casting until the change completes.
        ControllerEnviroMill._OnSceneChangeChosen += (Vector3 _) =>
        {
            foreach (KeyValuePair<eSpells, SpellBase> a in _spells)
            {
                if (a.Value != null)
                {
                    a.Value.RemoveFromScene();
                }
            }
        };

        ControllerEnviroMill._OnSceneChangeChosen += (Vector3 _) =>
        {
            _spellCastIsBlocked = true;
        };

        ControllerEnviroMill._OnSceneChangeComplete += () =>
        {
            _spellCastIsBlocked = false;
        };

        // Order matters: HandleSessionStart looks spells up in _spells, so the instances must
        // exist first.
        SetUpSpellInstances();
        LoadSpellCaseCountDictionary();
        HandleSessionStart();
    }

    private void Update()
    {
        // SpellBase is not a MonoBehaviour, so spells tick, count down cooldowns and run queued
        // effects only through this loop.
        if (_spells == null) { return; }

        foreach (KeyValuePair<eSpells, SpellBase> a in _spells)
        {
            if (a.Value != null)
            {
                a.Value.Update();
            }
        }
    }

    private void OnDestroy()
    {
        ControllerEnviroMill._OnSceneChangeChosen -= (Vector3 _) =>
        {
            _spellCastIsBlocked = true;
        };

        ControllerEnviroMill._OnSceneChangeComplete -= () =>
        {
            _spellCastIsBlocked = false;
        };
    }

    public int GetSpellCastCount(eSpells spell)
    {
        if (_spellCastCount.ContainsKey(spell))
        {
            return _spellCastCount[spell];
        }

        return 0;
    }


    public int GetTotalSpellCastCount()
    {
        int total = 0;

        // Only real spell indexes are summed, so a loaded entry with an out-of-range index is kept
        // but not counted; counts {4:3, 8:1} total 4.
        for (int i = (int)eSpells.FIRE_BALL; i < (int)eSpells.NUM_SPELLS; ++i)
        {
            var spell = (eSpells)i;
            if (_spellCastCount.ContainsKey(spell))
            {
                total += _spellCastCount[spell];
            }
        }

        return total;
    }


    public void AddBezerkerTime(float duration)
    {
        // CastSpell skips the _pCanBeCast check for BEZERKER_MODE and hands this data array to the
        // spell's own Cast.
        CastSpell(eSpells.BEZERKER_MODE, new object[] { duration, true });
    }

    #region Called from inside
    private void IncreaseSpellCastCount(eSpells spell, int increaseBy)
    {
        if (_spellCastCount.ContainsKey(spell))
        {
            _spellCastCount[spell] += increaseBy;
        }
        else
        {
            _spellCastCount.Add(spell, increaseBy);
        }

        // The count is saved on every increment.
        StoreNomMergeCountDictionary();
    }

    private void LoadSpellCaseCountDictionary()
    {
        string fullDictionaryString = PlayerPrefs.HasKey(SAVE_KEY_SPELLS_CAST) ? PlayerPrefs.GetString(SAVE_KEY_SPELLS_CAST) : string.Empty;
        // The stored form is index!count pairs, each ended by '~'. The trailing '~' leaves an
        // empty last piece, and a missing or empty string gives a single empty piece; the two-part
        // check skips both.
        string[] pairStrings = fullDictionaryString.Split('~');

        _spellCastCount.Clear();

        for (int i = 0; i < pairStrings.Length; ++i)
        {
            int value = 0;
            int spellIndex = 0;

            string[] p = pairStrings[i].Split('!');

            if (p.Length == 2)
            {
                if (int.TryParse(p[0], out spellIndex))
                {
                    if (int.TryParse(p[1], out value))
                    {
                        // Any parsed integer is cast to eSpells with no range check, and a
                        // repeated index makes Add throw.
                        _spellCastCount.Add((eSpells)spellIndex, value);
                    }
                }
            }
        }
    }

    private void StoreNomMergeCountDictionary()
    {
        string saveString = string.Empty;

        foreach (var p in _spellCastCount.Keys)
        {
            // SPAWN_RATE cast 3 times and MAGICIAN once give "4!3~8!1~", in dictionary enumeration
            // order.
            saveString += ((int)p).ToString();
            saveString += "!";
            saveString += _spellCastCount[p].ToString();
            saveString += "~";
        }

        PlayerPrefs.SetString(SAVE_KEY_SPELLS_CAST, saveString);
    }

    private void SetUpSpellInstances()
    {
        // Eleven spells are registered; FIRE_BALL and FREEZE get no entry, so every static query
        // treats them as absent.
        _spells = new Dictionary<eSpells, SpellBase>();

        _spells.Add(eSpells.BEZERKER_MODE, new SpellBezerker());
        // Setting _pBpName loads the blueprint and initialises the spell's data from it, so each
        // assignment must come after its constructor.
        _spells[eSpells.BEZERKER_MODE]._pBpName = SPELL_BP_NAMES[(int)eSpells.BEZERKER_MODE];

        _spells.Add(eSpells.DOUBLE_COINS, new Spellx2Coins());
        _spells[eSpells.DOUBLE_COINS]._pBpName = SPELL_BP_NAMES[(int)eSpells.DOUBLE_COINS];

        _spells.Add(eSpells.SPAWN_RATE, new SpellSpawnRate());
        _spells[eSpells.SPAWN_RATE]._pBpName = SPELL_BP_NAMES[(int)eSpells.SPAWN_RATE];

        _spells.Add(eSpells.SCALE_ENEMIES, new SpellScaleEnemies());
        _spells[eSpells.SCALE_ENEMIES]._pBpName = SPELL_BP_NAMES[(int)eSpells.SCALE_ENEMIES];

        _spells.Add(eSpells.WHIRL_WIND, new SpellWhirlwind());
        _spells[eSpells.WHIRL_WIND]._pBpName = SPELL_BP_NAMES[(int)eSpells.WHIRL_WIND];

        _spells.Add(eSpells.FRUIT_POP, new SpellFruitPop());
        _spells[eSpells.FRUIT_POP]._pBpName = SPELL_BP_NAMES[(int)eSpells.FRUIT_POP];

        _spells.Add(eSpells.MAGICIAN, new SpellMagician());
        _spells[eSpells.MAGICIAN]._pBpName = SPELL_BP_NAMES[(int)eSpells.MAGICIAN];

        _spells.Add(eSpells.CATS_SPEED, new SpellCatsSpeed());
        _spells[eSpells.CATS_SPEED]._pBpName = SPELL_BP_NAMES[(int)eSpells.CATS_SPEED];

        _spells.Add(eSpells.HARVEST_TIME, new SpellHarvestTime());
        _spells[eSpells.HARVEST_TIME]._pBpName = SPELL_BP_NAMES[(int)eSpells.HARVEST_TIME];

        _spells.Add(eSpells.FRUIT_PARTY, new SpellFruitParty());
        _spells[eSpells.FRUIT_PARTY]._pBpName = SPELL_BP_NAMES[(int)eSpells.FRUIT_PARTY];

        _spells.Add(eSpells.KINGS_GIFT, new SpellKingsGift());
        _spells[eSpells.KINGS_GIFT]._pBpName = SPELL_BP_NAMES[(int)eSpells.KINGS_GIFT];
    }

    private void HandleSessionStart()
    {
        // A missing key gives an empty string, which skips the restore and leaves the spells in
        // their freshly built state.
        string lastPlayTime = PlayerPrefs.GetString(SAVE_KEY_LAST_TIME, string.Empty);

        // The saved time is parsed with the current culture, matching the default
        // DateTime.ToString used when saving; one that does not parse counts as no saved time.
        DateTime lastPlayDateTime;
        if (!string.IsNullOrEmpty(lastPlayTime) && DateTime.TryParse(lastPlayTime, out lastPlayDateTime))
        {
            for (int i = 0; i < _timedSpells.Length; ++i)
            {
                eSpells spell = _timedSpells[i];
                if (_spells.ContainsKey(spell))
                {
                    // Time elapsed since the saved session end, measured on the same clock used
                    // when saving.
                    TimeSpan difference = InternetTime._pFallbackNow - lastPlayDateTime;
                    // Remaining cooldown is the saved value minus the elapsed seconds: 120 saved
                    // and 45 elapsed leaves 75, while 200 elapsed goes below zero and is set to 0
                    // below. A missing saved value reads as 0.
                    float cooldown = PlayerPrefs.GetFloat(SAVE_KEY_SPELL_COOLDOWN_TIMER + spell, 0f) - (float)difference.TotalSeconds;

                    if (cooldown > 0)
                    {
                        // SpellBase.ForceCoolDown does nothing, so this has an effect only for
                        // spell classes that override it.
                        _spells[spell].ForceCoolDown(cooldown);
                    }
                    else
                    {
                        _spells[spell].ForceCoolDown(0f);
                    }
                }
            }
        }
    }

    private void PrepareForSessionEnd()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "Preparing for session end");

        //  Go through all the spells that are timed and see if they have any cooldown
        for (int i = 0; i < _timedSpells.Length; ++i)
        {
            eSpells spell = _timedSpells[i];
            if (_spells.ContainsKey(spell))
            {
                // Saved under the prefix plus the enum name, the same key HandleSessionStart reads
                // back.
                PlayerPrefs.SetFloat(SAVE_KEY_SPELL_COOLDOWN_TIMER + spell, _spells[spell]._pTimerCoolDown);
            }
        }

        DateTime now = InternetTime._pFallbackNow;
        string nowString = now.ToString();
        Debug.Log(DEBUG_LOG_PREFIX + "Session End Time is: " + nowString);

        PlayerPrefs.SetString(SAVE_KEY_LAST_TIME, nowString);
        // Flushes PlayerPrefs to disk so the saved state survives if the paused app is then
        // killed.
        PlayerPrefs.Save();
    }
    #endregion

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }

    private void OnApplicationPause(bool pause)
    {
        // Pausing writes the session-end state and remembers whether a full-screen ad caused the
        // pause, for use on resume.
        if (pause)
        {
            //  We are pausing, cache this info
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            PrepareForSessionEnd();
        }
        else
        {
            //  We are unpausing
            if (!_isPausingForAd)
            {
                // After an ad the restore is skipped, so cooldowns keep their in-memory values and
                // are not reduced by the time the ad was showing.
                HandleSessionStart();
            }
        }
    }


}
