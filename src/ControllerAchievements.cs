/*
 * Keeps a persistent singleton that tracks achievement progress and completion and saves it in
 * PlayerPrefs under keys built from each achievement's _pItemName. Start loads a bit-field state
 * and a count for every achievement that GameData lists. After that, Update checks one achievement
 * per frame in a round-robin. It reads live totals from MergeManager, GameBoard, ControllerSpells
 * and ControllerLevel and passes them through SetAchievementCount, which stores the value and
 * reports whether the target is reached. Completion sets bit 0 and the persisted new-achievement
 * flag, and claiming sets bit 1. A debug menu exposes reset-all and complete-all actions.
 */
using UnityEngine;

//******************************************************************************
//******************************************************************************


public class ControllerAchievements : MonoBehaviour
    {
    private const string DEBUG_LOG_PREFIX                       = "ControllerAchievements - ";

    /// <summary>
    /// Prefix joined to an achievement's _pItemName, so an item named "X" is stored under "AST_X".
    /// The stored value is a bit field: bit 0 means complete and bit 1 means claimed.
    /// </summary>
    private const string PREFS_KEY_ACHIEVEMENT_STATE            = "AST_";
    /// <summary>
    /// Prefix for the stored progress count, which holds the last value passed to
    /// SetAchievementCount for that achievement.
    /// </summary>
    private const string PREFS_KEY_ACHIEVEMENT_COUNT            = "ACT_";
    /// <summary>
    /// Single key for the new-achievement flag, stored as 1 for true and 0 for false.
    /// </summary>
    private const string PREFS_KEY_ACHIEVEMENT_NEW                          = "ANEW";

    /// <summary>
    /// Set by the first instance in Awake and cleared in OnDestroy, so it is null before Awake and
    /// after that object is destroyed.
    /// </summary>
    private static  ControllerAchievements  _instance           = null;

    private int                             _numAchievements    = 0;
    /// <summary>
    /// Index of the achievement that the next ProcessAchievements call will check. It wraps back to
    /// 0 after the last one.
    /// </summary>
    private int                             _currentAchievement = 0;

    /// <summary>
    /// Both arrays stay null until InitialiseAchievements sizes them to _numAchievements. The
    /// getters guard against null, but the setters index the arrays directly, so they must not be
    /// called before Start has run.
    /// </summary>
    private int[]                           _achievementsState  = null;
    private int[]                   _achievementsCount  = null;

    private bool                    _newAchievement     = false;

    //******************************************************************************
    //******************************************************************************

    public static ControllerAchievements _pInstance
        {
        get
            {
            return (_instance);
            }
        }

    /// <summary>
    /// Setting this writes PlayerPrefs at once. Start loads the stored value straight into the
    /// field so that loading does not write the key back.
    /// </summary>
    public bool                 _pNewAchievement
        {
        get
            {
            return (_newAchievement);
            }

        set
            {
            _newAchievement = value;
            PlayerPrefs.SetInt(PREFS_KEY_ACHIEVEMENT_NEW, (_newAchievement?1:0));
            }
        }

    public int _pNumAchievements
        {
        get
            {
            return (_numAchievements);
            }

        }

    //******************************************************************************
    //******************************************************************************

    private void Awake()
        {
        //  check if pre-existing proxy (in case the prefab in scene A is forgotten and has already been created earlier)
        if(_instance != null)
            {
            Debug.LogWarning("ControllerAchievements - instance already exists, there should only ever be one....");
            Destroy(this.gameObject);
            return;
            }

        // DontDestroyOnLoad keeps this object, and its in-memory counts, alive across scene loads.
        _instance		=	this;
        DontDestroyOnLoad(this.gameObject);
        }

    //******************************************************************************

    void Start ()
        {
        AddDebugMenu();
        // Loads the arrays before the first Update, because ProcessAchievements indexes them
        // whenever _numAchievements is above zero.
        InitialiseAchievements();

        // When the key is absent, the property setter writes 0, so the key exists after the first
        // run.
        if(PlayerPrefs.HasKey(PREFS_KEY_ACHIEVEMENT_NEW) == true)
            {
            int    val    = PlayerPrefs    .    GetInt   (   PREFS_KEY_ACHIEVEMENT_NEW, 0   );
            _newAchievement = (val != 0) ?   true    :    false   ;
            }
        else
            {
            _pNewAchievement    =   false;
            }
        }

    //******************************************************************************

    void Update()
        {
        ProcessAchievements();
        }

    //******************************************************************************


    private void OnDestroy()
        {
        // Only the registered instance clears the reference. A duplicate destroyed in Awake
        // therefore leaves the live singleton in place.
        if(_instance == this)
            {
            _instance = null;
            }
        }


    //******************************************************************************
    //******************************************************************************

    private void InitialiseAchievements()
        {
        // Stays 0 when GameData or its achievement data is not ready yet. ProcessAchievements then
        // returns early every frame and the arrays remain null.
        _numAchievements = 0; 

        if ((GameData._pInstance != null) && (GameData._pInstance._achievementData != null))
            {
            _numAchievements = GameData._pInstance.GetAchievementCount();
            _achievementsState = new int[_numAchievements];
            _achievementsCount = new int[_numAchievements];

            string   prefsKey    =  string.Empty;

            for( int i = 0; i < _numAchievements; i++ )
                {
                Achievement     achievement =   GameData._pInstance.GetAchievement(i);

                // A null achievement keeps state 0 and count 0 in the freshly allocated arrays.
                if(achievement != null)
                    {
                    prefsKey    =    PREFS_KEY_ACHIEVEMENT_STATE + achievement._pItemName;
                    _achievementsState [i]  =   PlayerPrefs.GetInt(prefsKey, 0);

                    prefsKey    =    PREFS_KEY_ACHIEVEMENT_COUNT + achievement._pItemName;
                    _achievementsCount [i]  =   PlayerPrefs.GetInt(prefsKey, 0);
                    }
                }
            }
        }

    //******************************************************************************
    //******************************************************************************

    private void ProcessAchievements()
        {
        //  only check one achievement per frame
        if(_numAchievements == 0)
            {
            return;
            }

        // Every manager used by the switch below must exist before any achievement is checked. If
        // one is missing, the frame is skipped without advancing _currentAchievement.
        if (GameData._pInstance == null)
            {
            return;
            }

        if(GameData._pInstance._achievementData == null)
            {
            return;
            }

        if(GameBoard._pInstance == null)
            {
            return;
            }

        if(MergeManager._pInstance == null)
            {
            return;
            }

        if(ControllerSpells._pInstance == null)
            {
            return;
            }


        Achievement     achievement     =   GameData._pInstance.GetAchievement(_currentAchievement);

        if(achievement != null)
            {

            Achievement .   eAchievementType    achievementType     =   achievement._pType;
            bool                                bComplete           =   false;

            // Bit 0 marks an achievement as complete. Once it is set, that achievement is skipped,
            // so its stored count stops changing.
            if( (_achievementsState [ _currentAchievement ] & ( 1 << 0 )) == 0)
                {
                switch(achievementType)
                    {

                    // Most cases pass a running total to SetAchievementCount. That method stores
                    // the total and returns true once it reaches the achievement's _pCount.
                    case   Achievement.eAchievementType.MERGE_DM                   :
                        {
                        int  mergeCount  =  MergeManager._pInstance.GetTotalNomMergeCount( );
                        bComplete       =  SetAchievementCount(_currentAchievement, mergeCount);                          

                        break;
                        }

                    // _pTypeData is 1-based here. For example, _pTypeData 3 reads the merge count
                    // at index 2.
                    case   Achievement.eAchievementType.MERGE_TO_MAKE_TYPE         :
                        {
                        //  -1 as we need zero based index
                        int  mergeCount  =  MergeManager._pInstance.GetNomMergeCount(achievement._pTypeData-1);
                        bComplete       =  SetAchievementCount(_currentAchievement, mergeCount);                        

                        break;
                        }


                    case   Achievement.eAchievementType.NOM_DISCOVERED_TYPE        :
                        {
                        // Nothing is stored for this case. With _pTypeData 5, the achievement
                        // completes once the highest monster index seen reaches 4.
                        if(ControllerLevel._pHighestMonsterIndexSeen >= (achievement._pTypeData-1))      //   we need 0 indexed arrays
                            {
                            bComplete  =  true;          
                            }

                        break;
                        }


                    case   Achievement.eAchievementType.NOM_IN_PLAY_ANY_DM         :
                        {
                        int  nomInPlay    =    MergeManager._pInstance.GetInPlayCountAny( ); 
                        bComplete         =    SetAchievementCount(_currentAchievement, nomInPlay);                          

                        break;
                        }


                    case   Achievement.eAchievementType.NOM_IN_PLAY_TYPE           :
                        {
                        //  -1 as we need zero based index
                        int  nomInPlay  =    MergeManager._pInstance.GetInPlayCountByIndex(achievement._pTypeData-1);
                        bComplete       =    SetAchievementCount(_currentAchievement, nomInPlay);
                        break;
                        }


                    case   Achievement.eAchievementType.NOM_PURCHASED_TYPE         :
                        {
                        //  -1 as we need zero based index
                        int  purchaseCount  =    MergeManager._pInstance.GetNomPurchaseCount(achievement._pTypeData-1);
                        bComplete           =    SetAchievementCount(_currentAchievement, purchaseCount);
                        break;
                        }


                    case   Achievement.eAchievementType.CHESTS_OPENED_DM           :
                        {
                        // Chests, fruit, bosses and ads all come from GameBoard counters and are
                        // passed straight through as progress.
                        int  chestsOpened  =   GameBoard._pInstance._pChestsOpened;
                        bComplete          =   SetAchievementCount(_currentAchievement, chestsOpened);
                        break;
                        }


                    case   Achievement.eAchievementType.FRUIT_EATEN_DM             :
                        {
                        int  fruitsEaten  =   GameBoard._pInstance._pFruitsEaten;
                        bComplete         =   SetAchievementCount(_currentAchievement, fruitsEaten);
                        break;
                        }


                    case   Achievement.eAchievementType.BOSSES_DEFEATED_DM         :
                        {
                        int  bossesKilled  =   GameBoard._pInstance._pBossesKilled;
                        bComplete          =   SetAchievementCount(_currentAchievement, bossesKilled);
                        break;
                        }


                    case   Achievement.eAchievementType.ADS_WATCHED_DM             :
                        {
                        int  adsWatched    =   GameBoard._pInstance._pAdsWatched;
                        bComplete          =   SetAchievementCount(_currentAchievement, adsWatched);
                        break;
                        }


                    case   Achievement.eAchievementType.NOM_GAINED_ANY_DM          :
                        {
                        // The index passed to GetNomGainedCount is _pTypeData-1, the same 1-based
                        // to 0-based shift used by the type cases.
                        int  nomGained  =  MergeManager._pInstance.GetNomGainedCount(achievement._pTypeData-1);
                        bComplete       =  SetAchievementCount(_currentAchievement, nomGained);
                        break;
                        }

                    case   Achievement.eAchievementType.LEVEL_REACHED              :
                        {
                        // The level is compared with _pTypeData without any shift, and no count is
                        // stored. For example, _pTypeData 10 completes on level 10 or higher.
                        if(ControllerLevel._pLevelCurrent >= achievement._pTypeData)
                            {
                            bComplete  =  true;
                            }
                        break;
                        }

                    case   Achievement.eAchievementType.SPELLS_CAST_TOTAL_DM       :
                        {
                        int  totalSpellCasts    =  ControllerSpells._pInstance.GetTotalSpellCastCount();
                        bComplete               =  SetAchievementCount(_currentAchievement, totalSpellCasts);
                        break;
                        }

                    case   Achievement.eAchievementType.SPELL_CAST_TYPE            :
                        {
                        //  watch out for array bounds
                        if(achievement._pTypeData >= 0  &&  achievement._pTypeData < 13)
                            {
                            int  spellCasts    =  ControllerSpells._pInstance.GetSpellCastCount((ControllerSpells.eSpells)achievement._pTypeData);
                            bComplete               =  SetAchievementCount(_currentAchievement, spellCasts);
                            }
                        break;
                        }

                    case   Achievement.eAchievementType.NOM_PURCHASED_ANY_DM       :
                        {
                        int  nomPurchased   =   MergeManager._pInstance.GetNomPurchaseCountTotal( );
                        bComplete           =   SetAchievementCount(_currentAchievement, nomPurchased);
                        break;
                        }

                    }

                // Every case leaves bComplete false unless its threshold is met, so completion is
                // only recorded on the frame the check passes.
                if(bComplete == true)
                    {
                    SetAchievementComplete(_currentAchievement);
                    }
                }

            }

        // The index advances even when the achievement is null or already complete, so a full
        // sweep of N achievements takes N frames. With 5 achievements, index 4 becomes 5, which
        // wraps to 0.
        _currentAchievement ++;
        if(_currentAchievement >= (_numAchievements))
            {
            _currentAchievement -= _numAchievements;
            }

        }


    //******************************************************************************
    //******************************************************************************

    public bool GetAchievementComplete(int index)
        {
        if(_achievementsState == null)
            {
            return (false);
            }

        // Bit 0 is the completion flag set by SetAchievementComplete or CompleteAll.
        if((_achievementsState[index] & (1 << 0)) != 0)
            {
            return (true);
            }
    
        return (false);
        }

    //******************************************************************************

    public bool GetAchievementClaimed(int index)
        {
        if(_achievementsState == null)
            {
            return (false);
            }

        // Bit 1 is the claimed flag set only by SetAchievementClaimed. This getter tests it
        // separately from bit 0.
        if((_achievementsState[index] & (1 << 1)) != 0)
            {
            return (true);
            }
    
        return (false);
        }

    //******************************************************************************

    public void  SetAchievementComplete(int index)
        {
        // OR-ing in the bit keeps any claimed bit already set. The property assignment also
        // persists the new-achievement flag.
        _achievementsState[index] |= (1 << 0);

        this        ._pNewAchievement   =   true;

        Achievement     achievement     =   GameData._pInstance.GetAchievement(index);

        if(achievement != null)
            {
            // Saves the whole bit field, not just the completion bit, so that claimed and complete
            // stay consistent in storage.
            PlayerPrefs.SetInt(PREFS_KEY_ACHIEVEMENT_STATE + achievement._pItemName, _achievementsState[index]);
            }
        }

    //******************************************************************************

    public void  SetAchievementClaimed(int index)
        {
        // Unlike completion, claiming does not raise the new-achievement flag.
        _achievementsState[index] |= (1 << 1);

        Achievement     achievement     =   GameData._pInstance.GetAchievement(index);

        if(achievement != null)
            {
            PlayerPrefs.SetInt(PREFS_KEY_ACHIEVEMENT_STATE + achievement._pItemName, _achievementsState[index]);
            }
        }

    //******************************************************************************
    //******************************************************************************

    public int GetAchievementCount(int index)
        {
        if(_achievementsCount == null)
            {
            return (0);
            }

        return (_achievementsCount[index]);
        }

    //******************************************************************************

    public bool SetAchievementCount(int index, int value)
        {
        // The value goes into memory even when the achievement is null, but it is only persisted
        // and compared when the achievement exists. For example, with _pCount 10, a value of 12
        // returns true and 9 returns false.
        _achievementsCount[index] = value;

        Achievement     achievement     =   GameData._pInstance.GetAchievement(index);

        if(achievement != null)
            {
            PlayerPrefs.SetInt(PREFS_KEY_ACHIEVEMENT_COUNT + achievement._pItemName, _achievementsCount[index]);

            if(value >= achievement._pCount)
                {
                return (true);
                }
            }

        return (false);
        }

    //******************************************************************************
    //******************************************************************************

    public void ResetAll()
        {
        if ((GameData._pInstance != null) && (GameData._pInstance._achievementData != null))
            {
            // The count is read again from GameData rather than taken from _numAchievements. The
            // loop then indexes the arrays allocated in InitialiseAchievements.
            float      numAchievements =  GameData._pInstance.GetAchievementCount();
            string     prefsKey        =  string.Empty;

            for( int i = 0; i < numAchievements; i++ )
                {
                Achievement     achievement =   GameData._pInstance.GetAchievement(i);

                if(achievement != null)
                    {
                    prefsKey    =    PREFS_KEY_ACHIEVEMENT_STATE + achievement._pItemName;
                    // Both the in-memory entry and its PlayerPrefs key are zeroed, so the reset
                    // also holds after a restart.
                    _achievementsState [i]  = 0;
                    PlayerPrefs.SetInt(prefsKey, 0);

                    prefsKey    =    PREFS_KEY_ACHIEVEMENT_COUNT + achievement._pItemName;
                    _achievementsCount [i]  = 0;
                    PlayerPrefs.SetInt(prefsKey, 0);
                    }
                }
            }


        // The reset also clears the EASY and HARD daily missions when that controller exists.
        if(ControllerDailyMissions._pInstance != null)
            {
            ControllerDailyMissions._pInstance.ResetMission(ControllerDailyMissions.eDmType.EASY);
            ControllerDailyMissions._pInstance.ResetMission(ControllerDailyMissions.eDmType.HARD);
            }
        }

    //******************************************************************************
    private void    CompleteAll()
        {
        // CompleteAll also recounts achievements from GameData. It sets each state to exactly 1,
        // which marks complete and clears claimed. This happens only in memory: PlayerPrefs and
        // the new-achievement flag are not written.
        _numAchievements = 0;
        if((GameData._pInstance != null) && (GameData._pInstance._achievementData != null))
            {
            _numAchievements = GameData._pInstance.GetAchievementCount();

            for(int i = 0; i < _numAchievements; i ++)
                {
                _achievementsState [i]  =  1; 
                }
            }
        }


    //******************************************************************************
    //******************************************************************************

    private void AddDebugMenu()
        {
        // Registers a root "ACHIEVEMENTS" menu whose two buttons call ResetAll and CompleteAll.
        MirevexDebugMenu mirevexDebugMenu   =   new MirevexDebugMenu("ACHIEVEMENTS");

        mirevexDebugMenu  .    AddButton   (       new MirevexDebugMenuButton( mirevexDebugMenu, "RESET ALL", () => { ResetAll    ( );} )        );

        mirevexDebugMenu  .    AddButton   (       new MirevexDebugMenuButton( mirevexDebugMenu, "COMPLETE ALL", () => { CompleteAll    ( );} )        );

        MirevexDebugMenuManager.RegisterRootDebugMenu(mirevexDebugMenu);
        }

    }
