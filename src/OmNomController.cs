/*
 * Keeps one OmNom companion actor in the scene and manages its hats, its walk destination and
 * flag, the fruit it targets, and its reminder thought bubbles. Awake hooks boss-kill and
 * scene-change events and loads hat state from PlayerPrefs. Start spawns the actor if game data
 * marks it active, then loads the reminder timers. Update ticks the flag cooldown, the
 * gold-per-second figure, the delayed hat-unlock screen and the reminder countdowns. Player taps
 * go through SetOmNomDestinationPosition, which places a flag and picks the nearest fruit in
 * range. Hat state is saved on every change, and reminder timers are saved on quit, on non-ad
 * pauses and on destroy.
 */
using PrinoLix.Ads;
using DataBlueprints;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorreVo;

/// <summary>
/// Only the first instance to wake becomes _instance. Later instances still subscribe to events and
/// load state, but they can't be reached through _pInstance.
/// </summary>
public class OmNomController : MonoBehaviour
{
    //Static
    private static OmNomController _instance;
    /// <summary>
    /// Returns the first awakened controller. It is null before any Awake has run.
    /// </summary>
    public static OmNomController _pInstance { get { return _instance; } }
    /// <summary>
    /// Raised with the newly assigned hat. It gets null when the hat is removed or the assigned
    /// index is -1.
    /// </summary>
    public static System.Action<Hat> _OnHatAssigned = null;
    /// <summary>
    /// Raised after a destination and its flag have been set.
    /// </summary>
    public static System.Action _OnDestinationSet = null;
    /// <summary>
    /// Raised when FindClosestFruitTarget marks a new fruit.
    /// </summary>
    public static System.Action _OnFruitTargeted = null;

    /// <summary>
    /// Type of the hat picked by the latest UnlockRandomHat call, or INVALID when that call found
    /// no locked hat.
    /// </summary>
    public static Hat.eHatType _pLastRandomUnlockedHatType { get; set; } = Hat.eHatType.INVALID;

    //Defines
    private const string OMNOM_PREFAB           = "OmNom";
    /// <summary>
    /// PlayerPrefs key for the current hat index. The stored value may be -1, which means no hat.
    /// </summary>
    private const string SAVE_HAT_INDEX         = "OMHI";
    /// <summary>
    /// PlayerPrefs key for a '~'-joined list of unlocked hat type values, such as "0~3~5".
    /// </summary>
    private const string SAVE_UNLOCKED_HATS     = "OMULH";
    /// <summary>
    /// Seconds between a boss kill and the hat-unlocked popup.
    /// </summary>
    private const float SHOW_UNLOCK_SCREEN_DELAY = 2f;

    /// <summary>
    /// Greatest distance from a tapped position to the nearest enemy for that enemy to become
    /// OmNom's target fruit.
    /// </summary>
    private const float TARGET_RANGE = 0.65f;
    private const float TARGET_RANGE_FTUE = 5f;

    /// <summary>
    /// Seconds after placing a flag before another one can be placed without force.
    /// </summary>
    private const float FLAG_DROP_COOLDOWN = 1f;
    /// <summary>
    /// Flags placed within this distance of OmNom get _pDropFlag cleared. The check compares
    /// squared distances, so the limit of 2 becomes 4.
    /// </summary>
    private const float FLAG_DROP_RANGE = 2f;

    /// <summary>
    /// Each reminder timer is saved under this prefix plus its array index, such as the prefix
    /// followed by "2".
    /// </summary>
    private const string SAVE_KEY_PREFIX_REMINDER_TIMERS = "ONCRT_";

    //Editor Serialized Fields
    [SerializeField] private Flag _omnomFlag = null;
    /// <summary>
    /// SetHat indexes this array directly and also compares each hat's type value with that index.
    /// The two agree only when element i has type value i.
    /// </summary>
    [SerializeField] private Hat[] _hats = null;

    //Non-Editor Serialized Fields
    private readonly Vector3 OMNOM_START_POS = new Vector3(-1f, 0f, -1f);
    /// <summary>
    /// Where OmNom is respawned after a scene change completes.
    /// </summary>
    private readonly Vector3 OMNOM_LEVEL_TRANSITION_POS = new Vector3(-15f, 0f, 0f);

    //Encapsulated Fields
    public ActorLogicOmNom _pActorOmNom { get { return (ActorLogicOmNom)_actor; } }
    /// <summary>
    /// Reads the hat array of the singleton, so it needs an awakened instance.
    /// </summary>
    public static int _pHatCount { get { return _instance._hats.Length; } }
    public Hat[] _pHats { get { return _hats; } }
    public int _pCurrentHatIndex { get { return _currentHatIndex; } }
    /// <summary>
    /// A destination counts as set while _destinationPosition differs from the INVALID_VECTOR_3
    /// sentinel.
    /// </summary>
    public bool _pHasDestinationSet { get { return _destinationPosition != GameDefines.GlobalDefines.INVALID_VECTOR_3; } }
    public bool _pHasTargetFruit { get { return _targetFruit != null; } }
    public Vector3 _pDestinationPosition { get { return _destinationPosition; } }
    public ActorLogicEnemy _pTargetFruit { get { return _targetFruit; } }
    public double _pOmnomGoldPerSecond { get { return _omnomGoldPerSecond; } }
    /// <summary>
    /// True while the brain's current MOVE behaviour is the reminder behaviour. It is false when
    /// there is no actor or no brain.
    /// </summary>
    public bool _pIsGivingReminder {
        get
        {
            if (_actor == null)
                return false;
            if (_actor._pBrain == null)
                return false;

            return _actor._pBrain.GetCurrentBehaviourIdFromType(eBType.MOVE) == (int)BehaveMoveOmNomReminder.eType.REMIND;
        }
    }
    /// <summary>
    /// The reminder chosen on the latest UpdateThoughtBubble pass that got past its guards.
    /// NUM_TYPES means none.
    /// </summary>
    public ThoughtBubble.eThoughtType _pReminderType { get { return _typeToRemind; } }

    //Dynamic Fields
    private int _currentHatIndex = -1;
    /// <summary>
    /// RemoveOmNom returns the actor but keeps this reference, so a non-null value does not mean
    /// active. _isOmNomActive tracks that.
    /// </summary>
    private ActorLogicBase _actor = null;
    /// <summary>
    /// Records whether the last pause came from a full-screen ad, so the matching resume can skip
    /// reloading.
    /// </summary>
    private bool _isPausingForAd = false;
    private bool _isOmNomActive = false;
    private Vector3 _destinationPosition = GameDefines.GlobalDefines.INVALID_VECTOR_3;
    /// <summary>
    /// Cleared for FLAG_DROP_COOLDOWN after each flag, and while a scene change is pending.
    /// </summary>
    private bool _canSpawnFlag = true;
    private Transform _cameraTrans = null;
    private bool _hasSetUpSpellBar = false;
    private ActorLogicEnemy _targetFruit = null;
    private GameObject _activeFlagObj = null;
    /// <summary>
    /// Update counts this toward zero. When it crosses zero, _canSpawnFlag is restored.
    /// </summary>
    private float _flagDropCoolDownTimer = 0f;
    /// <summary>
    /// Recomputed each frame as half the monster gold per second for the highest monster seen.
    /// </summary>
    private double _omnomGoldPerSecond = 0;
    /// <summary>
    /// A negative value means no unlock screen is pending. Otherwise it holds the seconds left
    /// before ShowUnlockedScreen.
    /// </summary>
    private float _showUnlockScreenTimer = -1f;

    /// <summary>
    /// Holds one countdown per ThoughtBubble type, indexed by the enum value and sized NUM_TYPES.
    /// ResetThoughtBubbleTimer creates it lazily.
    /// </summary>
    private float[] _countDownThoughtBubble = null;
    private ThoughtBubble.eThoughtType _typeToRemind = ThoughtBubble.eThoughtType.NUM_TYPES;

    /// <summary>
    /// Runs for every instance, not only the one stored as _instance. The event hooks added here
    /// are removed in OnDestroy.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        ActorLogicEnemy._OnBossKilled += OnBossKilled;
        ControllerEnviroMill._OnSceneChangeComplete += OnSceneChangeComplete;
        ControllerEnviroMill._OnSceneChangeChosen += OnSceneChangeChosen;

        // Cached so SpawnOmNom can turn the actor to face the camera.
        _cameraTrans = Camera.main.transform;

        LoadUnlockedHats();
        // Runs before any actor exists, so SetHat only updates flags, listeners and the save.
        // SpawnOmNom applies the visual hat later.
        LoadCurrentHat();

        AddDebugMenu();
    }

    private void Start()
    {
        // Spawns only when game data marks OmNom as active.
        if (GameData._pInstance != null && GameData._pInstance._omNomActive)
        {
            SpawnOmNom(OMNOM_START_POS);
        }

        // Creates the timer array with default durations, then overwrites the entries that have
        // saved values.
        LoadReminderTimers();

        //Cancel any active bubble from appropriate functionality
        ActorLogicChest._OnChestTapped += () => ResetThoughtBubbleTimer(ThoughtBubble.eThoughtType.FLOATING_CHEST);
        // Opening the matching feature restarts that reminder's full countdown.
        Screen_NaturesGift._OnScreenOpened += () => ResetThoughtBubbleTimer(ThoughtBubble.eThoughtType.NATURES_GIFT);
        Screen_FastGifts._OnScreenShown += () => ResetThoughtBubbleTimer(ThoughtBubble.eThoughtType.PRESENTS);
        Screen_SpeedMultiplierBuff._OnSpeedBuffScreenOpened += () => ResetThoughtBubbleTimer(ThoughtBubble.eThoughtType.GOLDEN_FRUIT);
    }

    private void Update()
    {
        // Counts only while positive, so the flag stays enabled once restored.
        if(_flagDropCoolDownTimer > 0f)
        {
            _flagDropCoolDownTimer -= Time.deltaTime;
            if(_flagDropCoolDownTimer <= 0f)
            {
                _canSpawnFlag = true;
            }
        }

        if(GameData._pInstance != null)
        {
            if (GameData._pInstance._omNomActive && _actor != null)
            {
                // If the highest monster seen earns 10 gold per second, OmNom's figure is 5.
                _omnomGoldPerSecond = GameData._pInstance.GetMonsterGoldPerSecond(ControllerLevel._pHighestMonsterIndexSeen) * 0.5;
            }
            else
            {
                // Zero while OmNom is inactive or not yet spawned.
                _omnomGoldPerSecond = 0;
            }
        }

        //Countdown the unlock screen
        if (_showUnlockScreenTimer >= 0f)
        {
            _showUnlockScreenTimer -= Time.deltaTime;
            if (_showUnlockScreenTimer < 0f)
            {
                // The popup shows only when no FTUE is running and the HUD is on top. Otherwise
                // the timer is parked at 0. Next frame, 0 minus deltaTime drops below zero again,
                // so the check repeats every frame until it passes.
                if(!ControllerFtue._pFtueActive && ScreenHelper._pHudOnTop)
                {
                    ShowUnlockedScreen();
                }
                else
                {
                    _showUnlockScreenTimer = 0f;
                }
            }
        }

        UpdateThoughtBubble();
    }

    /// <summary>
    /// Persists the hat index and reminder timers on quit.
    /// </summary>
    public void OnApplicationQuit()
    {
        SaveCurrentHat();
        SaveReminderTimers();
    }

    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // A pause caused by a full-screen ad does not save, and the resume that follows it
            // does not reload.
            _isPausingForAd = PrinoLix.Ads.AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            if (!_isPausingForAd)
            {
                SaveCurrentHat();
                SaveReminderTimers();
            }
            return;
        }

        // On a normal resume, the saved hat is reapplied through SetHat and the timers are
        // reloaded.
        if (!_isPausingForAd)
        {
            LoadCurrentHat();
            LoadReminderTimers();
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes the three handlers added in Awake, then persists the reminder timers.
        ActorLogicEnemy._OnBossKilled -= OnBossKilled;
        ControllerEnviroMill._OnSceneChangeComplete -= OnSceneChangeComplete;
        ControllerEnviroMill._OnSceneChangeChosen -= OnSceneChangeChosen;

        SaveReminderTimers();
    }

    //Public Methods
    public void SetOmNomDestinationPosition(Vector3 position, bool force = false)
    {
        if (_actor == null)
        {
            return;
        }

        // Simulated idle as reminding happens on simple behaviour
        if (_pIsGivingReminder)
        {
            return;
        }

        if (!force)
        {
            if (!_canSpawnFlag)
            {
                return;
            }

            if (_pActorOmNom._pIsEatingFruit)
            {
                return;
            }

            // With OMNOM_POS locked, a tap counts only if it lands near a fruit. This check
            // already sets the target, and the call further down repeats the search.
            if (!GameFeaturePermissions.CheckPermission(eFeature.OMNOM_POS) &&
                !FindClosestFruitTarget(position))
            {
                return;
            }
        }

        //Set Position + Flag
        _destinationPosition = position;

        // Only one flag exists at a time, so the old one is removed first.
        if (_activeFlagObj != null)
        {
            _activeFlagObj.GetComponent<Flag>().RemoveFlagFromScene();
        }

        if (_omnomFlag != null)
        {
            _activeFlagObj = Instantiate(_omnomFlag.gameObject, position, Quaternion.identity);

            // A tap 1.5 units from OmNom gives 2.25, which is at most 4, so the new flag gets
            // _pDropFlag cleared.
            if ((position - _actor._pPosition).sqrMagnitude <= (FLAG_DROP_RANGE * FLAG_DROP_RANGE) && _activeFlagObj != null)
            {
                Flag flag = _activeFlagObj.GetComponent<Flag>();
                if (flag != null)
                {
                    flag._pDropFlag = false;
                }
            }
        }

        //Set Flag Cooldown
        _canSpawnFlag = false;
        // Update restores _canSpawnFlag once this second has run out.
        _flagDropCoolDownTimer = FLAG_DROP_COOLDOWN;

        //Find Target
        FindClosestFruitTarget(position);

        if (_OnDestinationSet != null)
        {
            _OnDestinationSet();
        }
    }

    /// <summary>
    /// Clears the destination and the target reference. The flag is removed separately through
    /// RemoveFlag.
    /// </summary>
    public void ResetOmNomDestinationPosition()
    {
        if (_actor == null)
        {
            return;
        }

        _destinationPosition = GameDefines.GlobalDefines.INVALID_VECTOR_3;
        _targetFruit = null;
    }

    /// <summary>
    /// Asks the current flag to remove itself from the scene.
    /// </summary>
    public void RemoveFlag()
    {
        if (_activeFlagObj != null)
        {
            _activeFlagObj.GetComponent<Flag>().RemoveFlagFromScene();
        }
    }

    /// <summary>
    /// Makes the enemy nearest to position OmNom's target when it lies within TARGET_RANGE, and
    /// marks it as claimed. Returns false when there is no actor, OmNom is eating, OMNOM_EAT is
    /// locked, or nothing is close enough.
    /// </summary>
    public bool FindClosestFruitTarget(Vector3 position)
    {
        if (_actor == null)
        {
            return false;
        }

        if (_pActorOmNom._pIsEatingFruit)
        {
            return false;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.OMNOM_EAT))
        {
            return false;
        }

        // Releases the previous target before searching, so a miss leaves no target at all.
        if (_pHasTargetFruit)
        {
            _targetFruit._pIsMarkedForOmNom = false;
            _targetFruit = null;
        }

        ActorLogicEnemy closestEnemy = null;
        // GetNearestEnemyToPos returns a distance and hands back the enemy through out. A distance
        // of 0.5 passes the 0.65 limit, and 0.8 does not.
        if (ActorDataEnemy.GetNearestEnemyToPos(position, out closestEnemy) <= TARGET_RANGE)
        {
            if (_targetFruit != null)
            {
                _targetFruit._pIsMarkedForOmNom = false;
                _targetFruit = null;
            }
            // The enemy is checked on its own, apart from the distance, before it is marked and
            // announced.
            if (closestEnemy != null)
            {
                _targetFruit = closestEnemy;
                _targetFruit._pIsMarkedForOmNom = true;

                if (_OnFruitTargeted != null)
                {
                    _OnFruitTargeted();
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates the OmNom actor only once, and a second call while active does nothing. The actor is
    /// parented under the wave monsters, turned toward the camera, and given the saved hat or none.
    /// </summary>
    public void SpawnOmNom(Vector3 spawnPosition)
    {
        if (_isOmNomActive)
        {
            return;
        }
        _isOmNomActive = true;

        _actor = DorreVo.ActorDataBase.CreateActor(OMNOM_PREFAB, spawnPosition);
        _actor.transform.parent = ControllerWaves._pMonstersParentTrans;

        _actor.transform.LookAt(_cameraTrans);

        // Reads the saved index straight from PlayerPrefs, so the visual matches the last saved
        // hat.
        if (PlayerPrefs.HasKey(SAVE_HAT_INDEX))
        {
            SetHat(PlayerPrefs.GetInt(SAVE_HAT_INDEX));
        }
        else
        {
            RemoveHat();
        }

        // The spell bar is set up only on the first spawn that finds a SpellBook.
        if (SpellBook._instance != null && !_hasSetUpSpellBar)
        {
            SpellBook._instance.SetUpSpellBar();
            _hasSetUpSpellBar = true;
        }
    }

    /// <summary>
    /// Hides any showing thought bubble and returns the actor to its source.
    /// </summary>
    public void RemoveOmNom()
    {
        if (!_isOmNomActive)
        {
            return;
        }

        if (ThoughtBubble._pIsShowing)
        {
            ThoughtBubble.HideBubble();
        }

        _actor.ReturnActor();
        _isOmNomActive = false;
    }

    /// <summary>
    /// Returns the unlock state of the first hat with this type, or false if none matches.
    /// </summary>
    public bool IsHatUnlocked(Hat.eHatType type)
    {
        foreach (Hat hat in _hats)
        {
            if(hat._pType == type)
            {
                return hat._pIsUnlocked;
            }
        }
        return false;
    }

    public bool IsAnyHatUnlocked()
    {
        foreach (Hat hat in _hats)
        {
            if (hat._pIsUnlocked)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// -1 means no hat. Any other value indexes _hats directly.
    /// </summary>
    public Hat GetCurrentHat()
    {
        if (_currentHatIndex == -1)
        {
            return null;
        }
        return _hats[_currentHatIndex];
    }

    /// <summary>
    /// Assigns a hat by array index, with -1 meaning none. If game data has customisation off, the
    /// hat is removed instead, whatever the index. Listeners get the hat, or null for -1, and the
    /// index is saved at once.
    /// </summary>
    public void SetHat(int index)
    {
        if (_hats == null || _hats.Length == 0 )
        {
            return;
        }

        if (GameData._pInstance != null && !GameData._pInstance._pCustomisationActive)
        {
            RemoveHat();
            return;
        }

        _currentHatIndex = index;

        Hat hat = null;

        if (_currentHatIndex != -1)
        {
            hat = _hats[_currentHatIndex];

            // The visual is updated only when an actor exists, through the null-conditional chain.
            _pActorOmNom?._pActorVisualOmNom?.SetHat(_currentHatIndex);
        }

        foreach (Hat item in _hats)
        {
            // Marks as current the hat whose type value equals index. With index -1, no hat is
            // marked.
            item._pIsCurrent = (int)item._pType == index;
        }

        if (_OnHatAssigned != null)
        {
            _OnHatAssigned(hat);
        }

        SaveCurrentHat();
    }

    public void SetHat(Hat.eHatType type)
    {
        // Treats the enum value as the array index.
        int hatIndex = (int)type;
        SetHat(hatIndex);
    }


    /// <summary>
    /// Clears the hat in data, on the visual and for listeners, then saves -1.
    /// </summary>
    public void RemoveHat()
    {
        _currentHatIndex = -1;

        _pActorOmNom?._pActorVisualOmNom?.RemoveHat();

        foreach (Hat item in _hats)
        {
            item._pIsCurrent = false;
        }

        if (_OnHatAssigned != null)
        {
            _OnHatAssigned(null);
        }

        SaveCurrentHat();
    }

    /// <summary>
    /// Marks every hat of this type as unlocked and new, then writes the full unlocked list.
    /// </summary>
    public void UnlockHat(Hat.eHatType type)
    {
        if (_hats == null || _hats.Length == 0)
        {
            return;
        }

        for (int i = 0; i < _hats.Length; i++)
        {
            if (_hats[i]._pType == type)
            {
                _hats[i]._pIsUnlocked = true;
                _hats[i]._pIsNew = true;
            }
        }

        SaveUnlockedHats();
    }

    /// <summary>
    /// Picks evenly among the locked hats. Random.Range with ints excludes its upper bound, so with
    /// 3 locked hats it picks index 0, 1 or 2.
    /// </summary>
    public Hat UnlockRandomHat()
    {
        Hat[] allLockedHats = _hats.FindAll(x => !x._pIsUnlocked).ToArray();

        if(allLockedHats != null && allLockedHats.Length > 0)
        {
            Hat nextHatToUnlock = allLockedHats[Random.Range(0, allLockedHats.Length)];

            if(nextHatToUnlock != null)
            {
                UnlockHat(nextHatToUnlock._pType);
                _pLastRandomUnlockedHatType = nextHatToUnlock._pType;
                return nextHatToUnlock;
            }
        }

        // When every hat is already unlocked, nothing changes and INVALID is recorded.
        _pLastRandomUnlockedHatType = Hat.eHatType.INVALID;
        return null;
    }

    public Hat GetHatByType(Hat.eHatType hatType)
    {
        if (_hats == null || _hats.Length == 0)
        {
            return null;
        }

        for (int i = 0; i < _hats.Length; i++)
        {
            if (_hats[i]._pType == hatType)
            {
                return _hats[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Parses an enum name into T, ignoring case. System.Enum.Parse throws when the name is not
    /// found.
    /// </summary>
    public T ParseEnum<T>(string value)
    {
        return (T) System.Enum.Parse(typeof(T), value, true);
    }

    /// <summary>
    /// Sets the countdown seconds for one reminder type, or for all four when which is NUM_TYPES or
    /// any unlisted value. A non-negative timeOverride replaces the GameData default, so 0 makes
    /// the reminder due right away.
    /// </summary>
    public void ResetThoughtBubbleTimer(ThoughtBubble.eThoughtType which = ThoughtBubble.eThoughtType.NUM_TYPES, float timeOverride = -1f)
    {
        if (_countDownThoughtBubble == null)
        {
            // Lazy creation lets LoadReminderTimers and the Start listeners call this before
            // anything else has built the array.
            _countDownThoughtBubble = new float[((int)ThoughtBubble.eThoughtType.NUM_TYPES)];
        }
        switch (which)
        {
            case ThoughtBubble.eThoughtType.FLOATING_CHEST:
                _countDownThoughtBubble[(int)which] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeFloatingChest;
                break;
            case ThoughtBubble.eThoughtType.GOLDEN_FRUIT:
                _countDownThoughtBubble[(int)which] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeGoldFruit;
                break;
            case ThoughtBubble.eThoughtType.NATURES_GIFT:
                _countDownThoughtBubble[(int)which] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeNaturesGift;
                break;
            case ThoughtBubble.eThoughtType.PRESENTS:
                _countDownThoughtBubble[(int)which] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimePresents;
                break;
            default:
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.FLOATING_CHEST] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeFloatingChest;
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.GOLDEN_FRUIT] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeGoldFruit;
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.NATURES_GIFT] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimeNaturesGift;
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.PRESENTS] = timeOverride >= 0 ? timeOverride : GameData._pInstance._omNomRemindTimePresents;
                break;
        }
    }

    //Private Methods
    private void OnSceneChangeComplete()
    {
        // Respawns the actor at the level transition position.
        if (_actor != null)
        {
            RemoveOmNom();
            SpawnOmNom(OMNOM_LEVEL_TRANSITION_POS);
        }

        // Re-enables the flags that OnSceneChangeChosen turned off.
        _canSpawnFlag = true;
    }

    private void OnSceneChangeChosen(Vector3 dummyVector)
    {
        // Blocks new flags until the change completes. The current flag is destroyed outright
        // rather than through RemoveFlagFromScene.
        _canSpawnFlag = false;

        if (_activeFlagObj != null)
        {
            Destroy(_activeFlagObj);
        }
    }

    /// <summary>
    /// Each boss kill tries to unlock a random hat, pauses the level transition, fills the unlock
    /// screen with the boss name and index, and starts the delay before that screen shows.
    /// </summary>
    private void OnBossKilled(int attackerId)
    {
        // first unlock, then set name when boss was killed
        UnlockRandomHat();

        // Makes the level transition wait. This controller never clears the flag itself.
        ControllerEnviroMill._pIsPausingLevelTransition = true;

        if (Screen_HatUnlocked._pInstance != null)
        {
            Screen_HatUnlocked._pInstance.SetBossName(ControllerBoss._pBossName);

            if (ControllerBoss._pInstance != null)
            {
                int bossIndex = ControllerBoss._pInstance.FindBossTypeForLevel();
                Screen_HatUnlocked._pInstance.SetBossIndex(bossIndex);
            }
        }

        // Update counts this down and shows the popup once the HUD and FTUE allow it.
        _showUnlockScreenTimer = SHOW_UNLOCK_SCREEN_DELAY;
    }

    private void ShowUnlockedScreen()
    {
        // Prevents pushing the popup a second time while it is already showing.
        if (Screen_HatUnlocked._pInstance != null && !Screen_HatUnlocked._pInstance._pIsShowing)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_HatUnlocked._pInstance);
        }
    }

    /// <summary>
    /// Without a saved key, the in-memory index is reapplied, which is -1 on a first launch.
    /// </summary>
    private void LoadCurrentHat()
    {
        if (PlayerPrefs.HasKey(SAVE_HAT_INDEX))
        {
            _currentHatIndex = PlayerPrefs.GetInt(SAVE_HAT_INDEX);
        }

        SetHat(_currentHatIndex);
    }

    private void SaveCurrentHat()
    {
        // Called on every hat change as well as on quit and pause.
        PlayerPrefs.SetInt(SAVE_HAT_INDEX, _currentHatIndex);
        PlayerPrefs.Save();
    }

    private void LoadUnlockedHats()
    {
        if (PlayerPrefs.HasKey(SAVE_UNLOCKED_HATS))
        {
            // Each '~'-separated token is parsed as an int and matched to hats by type value, so
            // "2~4" unlocks types 2 and 4. Loading only adds unlocks and never clears them.
            string[] unlockedHats = PlayerPrefs.GetString(SAVE_UNLOCKED_HATS).Split('~');

            for (int i = 0; i < unlockedHats.Length; i++)
            {
                foreach (Hat hat in _hats)
                {
                    if ((int)hat._pType == int.Parse(unlockedHats[i]))
                    {
                        hat._pIsUnlocked = true;
                    }
                }
            }
        }
    }

    private void SaveUnlockedHats()
    {
        if (_hats == null || _hats.Length == 0 )
        {
            return;
        }

        string unlockedHats = string.Empty;
        for (int i = 0; i < _hats.Length; i++)
        {
            if (_hats[i]._pIsUnlocked)
            {
                // Appends "type~" for each unlocked hat, giving for example "2~4~", before the
                // trailing '~' is dropped.
                unlockedHats += (int)_hats[i]._pType + "~";
            }
        }

        //Remove extra delimiter
        unlockedHats = unlockedHats.Remove(unlockedHats.Length - 1);

        PlayerPrefs.SetString(SAVE_UNLOCKED_HATS, unlockedHats);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Checks the four reminders each frame in a fixed priority: nature's gift, floating chest,
    /// golden fruit, then presents. Only permitted and available features tick their countdowns.
    /// Once one reminder is due, the ones after it don't tick that frame. A due reminder pushes the
    /// REMIND move behaviour with its type and removes the flag.
    /// </summary>
    private void UpdateThoughtBubble()
    {
        if (!CouldShowBubbleIfWeWantedTo())
        {
            return;
        }
        if (ControllerBoss._pIsBossActive)
        {
            return;
        }

        // Reset on each pass so a reminder picked on an earlier frame is not reused.
        _typeToRemind = ThoughtBubble.eThoughtType.NUM_TYPES;

        if (_typeToRemind == ThoughtBubble.eThoughtType.NUM_TYPES &&
            GameFeaturePermissions.CheckPermission(eFeature.NATURE_GIFT_OPEN) &&
            NaturesGiftManager._pInstance != null &&
            NaturesGiftManager._pInstance._pCanShowNaturesGift)
        {
            // Only positive values are decremented, so a timer stops just past zero.
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.NATURES_GIFT] > 0f)
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.NATURES_GIFT] -= Time.deltaTime;

            // Due only when the countdown has run out and a free spin is available now.
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.NATURES_GIFT] <= 0 &&
                NaturesGiftManager._pSecondsUntilFreeSpin <= 0)
            {
                _typeToRemind = ThoughtBubble.eThoughtType.NATURES_GIFT;
            }
        }

        if (_typeToRemind == ThoughtBubble.eThoughtType.NUM_TYPES &&
            GameFeaturePermissions.CheckPermission(eFeature.FLOATING_CHEST) &&
            TreasureChestController._pCouldSpawn)
        {
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.FLOATING_CHEST] > 0f)
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.FLOATING_CHEST] -= Time.deltaTime;

            // The countdown alone is not enough, because a chest must also be active.
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.FLOATING_CHEST] <= 0 && TreasureChestController._pChestActive)
            {
                _typeToRemind = ThoughtBubble.eThoughtType.FLOATING_CHEST;
            }
        }

        if (_typeToRemind == ThoughtBubble.eThoughtType.NUM_TYPES &&
            GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT) &&
            SpeedBoostController._pIsSpeedBoostAllowed)
        {
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.GOLDEN_FRUIT] > 0f)
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.GOLDEN_FRUIT] -= Time.deltaTime;

            // Not due while a speed boost is already running.
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.GOLDEN_FRUIT] <= 0 && !SpeedBoostController._pIsSpeedBoostActive)
            {
                _typeToRemind = ThoughtBubble.eThoughtType.GOLDEN_FRUIT;
            }
        }

        if (_typeToRemind == ThoughtBubble.eThoughtType.NUM_TYPES &&
            GameFeaturePermissions.CheckPermission(eFeature.FREE_GIFT_BOOST) &&
            MergeManager._pInstance != null)
        {
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.PRESENTS] > 0f)
                _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.PRESENTS] -= Time.deltaTime;

            // Not due while doubled gift rewards are already on.
            if (_countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.PRESENTS] <= 0 && !MergeManager._pInstance._rewardDoubleAds)
            {
                _typeToRemind = ThoughtBubble.eThoughtType.PRESENTS;
            }
        }

        if (_typeToRemind == ThoughtBubble.eThoughtType.NUM_TYPES)
        {
            return;
        }

        // The type is set on the pushed behaviour. If the push returns null, no type is set, but
        // the flag is still removed.
        BehaveBase behaviour = _actor._pBrain.PushBehaviour((int)BehaveMoveOmNomReminder.eType.REMIND, eBType.MOVE);
        if (behaviour != null)
        {
            ((BehaveMoveOmNomReminder)behaviour)._pThoughtType = _typeToRemind;
        }

        RemoveFlag();
    }

    /// <summary>
    /// Reminders need the HUD on top, no FTUE, no bubble showing, a live actor and brain, and no
    /// reminder already running. When a reachability checker exists, they also need a verified
    /// connection.
    /// </summary>
    private bool CouldShowBubbleIfWeWantedTo()
    {
        if (!ScreenHelper._pHudOnTop)
        {
            return false;
        }
        if (ControllerFtue._pFtueActive)
        {
            return false;
        }
        if (ThoughtBubble._pIsShowing)
        {
            return false;
        }
        if (_actor == null)
        {
            return false;
        }
        if (_actor._pBrain == null)
        {
            return false;
        }
        if (_pIsGivingReminder)
        {
            return false;
        }
        if(InternetReachabilityVerifier.Instance != null && InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes each entry under the prefix plus its index. No PlayerPrefs.Save call is made here,
    /// unlike in the hat saves.
    /// </summary>
    private void SaveReminderTimers()
    {
        if(_countDownThoughtBubble == null)
        {
            return;
        }
        for (int i = 0; i < _countDownThoughtBubble.Length; i++)
        {
            PlayerPrefs.SetFloat(SAVE_KEY_PREFIX_REMINDER_TIMERS + i.ToString(), _countDownThoughtBubble[i]);
        }
    }

    /// <summary>
    /// Starts from the defaults and overwrites only the indexes that have a saved key, so a type
    /// that was never saved keeps its full countdown.
    /// </summary>
    private void LoadReminderTimers()
    {
        if(_countDownThoughtBubble == null)
        {
            ResetThoughtBubbleTimer();
        }

        string key = "";
        for (int i = 0; i < _countDownThoughtBubble.Length; i++)
        {
            key = SAVE_KEY_PREFIX_REMINDER_TIMERS + i.ToString();
            if (PlayerPrefs.HasKey(key))
            {
                _countDownThoughtBubble[i] = PlayerPrefs.GetFloat(key);
            }
        }
    }

    /// <summary>
    /// Registers a debug menu that toggles OmNom, unlocks hats and forces each reminder to be due.
    /// </summary>
    private void AddDebugMenu()
    {
        MirevexDebugMenu rootMenu = new MirevexDebugMenu("OMNOM");

        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "TOGGLE ON/OFF", () =>
        {
            // Toggling also updates GameData, so the choice carries over to the next Start.
            if (_isOmNomActive)
            {
                if (GameData._pInstance != null)
                {
                    GameData._pInstance._omNomActive = false;
                }
                RemoveOmNom();
            }
            else
            {
                if (GameData._pInstance != null)
                {
                    GameData._pInstance._omNomActive = true;
                }
                SpawnOmNom(OMNOM_START_POS);
            }
        }));

        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "UNLOCK HATS", () =>
        {
            // Casts each index from 0 to the enum name count minus one to a hat type and unlocks
            // it.
            int num = System.Enum.GetNames(typeof(Hat.eHatType)).Length;
            for (int i = 0; i < num; i++)
            {
                UnlockHat((Hat.eHatType)i);
            }
        }));

        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "REMIND P", () =>
        {
            // Zero makes this reminder due on the next UpdateThoughtBubble pass that reaches it.
            _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.PRESENTS] = 0;
        }));
        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "REMIND GF", () =>
        {
            _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.GOLDEN_FRUIT] = 0;
        }));
        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "REMIND FT", () =>
        {
            _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.FLOATING_CHEST] = 0;
        }));
        rootMenu.AddButton(new MirevexDebugMenuButton(rootMenu, "REMIND NG", () =>
        {
            _countDownThoughtBubble[(int)ThoughtBubble.eThoughtType.NATURES_GIFT] = 0;
        }));

        MirevexDebugMenuManager.RegisterRootDebugMenu(rootMenu);
    }
}
