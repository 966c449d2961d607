/*
 * Keeps a row of hatchery nests and their eggs, saves them to PlayerPrefs when the app is
 * backgrounded or quits, and reloads them when it resumes or initialises, taking off the time that
 * passed in between. The initialisation callback and resumes from the background call
 * HandleSessionStart, which rebuilds the nests and reuses any existing Nest and Egg objects. The
 * pause handler and quit call PrepareForSessionEnd, which saves and may schedule one hatch
 * notification. Between a resume and the delayed reload, Update stops ticking the nests, so old
 * timers don't run on top of the offline catch-up. Hatch events from the nests award the egg's
 * nomball, or shards if the player already has it.
 */
using System;
using System.Collections.Generic;
using PrinoLix;
using PrinoLix.Purchasing;
using PrinoLix.Ads;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ControllerHatchery : MonoBehaviour, InitialisationProxy.ITarget
{
    private const string DEBUG_LOG_PREFIX = "ControllerHatchery - ";

    #region fields
    /// <summary>
    /// Seconds Update waits after a resume before reloading from PlayerPrefs.
    /// </summary>
    private const float BACKGROUNDED_TIME_DELAY = 0.5f;

    // Player prefs keys
    private const string PPK__LAST_OPEN_TIME = "Hatchery_LastOpenTime";
    /// <summary>
    /// Per-nest keys get the nest index appended, so nest 3's egg state is stored under the egg
    /// state prefix plus "3".
    /// </summary>
    private const string PPK_PREFIX__NEST__IS_UNLOCKED = "Nest_IsUnlocked_";
    private const string PPK_PREFIX__NEST__HAS_EGG = "Nest_HasEgg_";
    private const string PPK_PREFIX__EGG__STATE = "Egg_State_";
    private const string PPK_PREFIX__EGG__CLICKS_LOVE = "Egg_ClicksLove_";
    private const string PPK_PREFIX__EGG__CLICKS_HAPPINESS = "Egg_ClicksHappiness_";
    private const string PPK_PREFIX__EGG__CLICKS_SILLINESS = "Egg_ClicksSilliness_";
    private const string PPK_PREFIX__EGG__RARITY = "Egg_Rarity_";
    private const string PPK_PREFIX__EGG__NOMBALL_ID = "Egg_NomballID_";
    private const string PPK_PREFIX__EGG__HATCH_TIMER = "Egg_HatchTimer_";
    private const string PPK_PREFIX__EGG__NURTURE_TIMER = "Egg_NurtureTimer_";

    /// <summary>
    /// Empty until the first load fills it up to the game data's maximum nest count, so GetNest and
    /// the nest count are only useful after initialisation.
    /// </summary>
    private readonly List<Hatchery.Nest> _nests = new List<Hatchery.Nest>();

    // Misc
    private float _backgroundedDelayTimer = 0f;
    /// <summary>
    /// These two flags are worked out at each pause and are still read at the matching resume to
    /// decide whether a reload is needed.
    /// </summary>
    private bool _isPausingForAd = false;
    private bool _isPausingForStore = false;
    private bool _calculateOfflineAfterBackgrounding = false;
    /// <summary>
    /// Never cleared in this class, so at most one hatch notification is scheduled while this
    /// object exists.
    /// </summary>
    private bool _hasSchedulesNotificaitonsThisSession = false;
    #endregion

    #region properties
    public static ControllerHatchery _pInstance { get; private set; }

    public InitialisationState _pInitialisationState { get; set; }

    public int _pNumNests { get { return _nests.Count; } }

    /// <summary>
    /// Returns -1 when no nest holds an egg in the READY_TO_HATCH state, including when there are
    /// no nests yet.
    /// </summary>
    public int _pIndexOfFirstNestWithEggReadyToHatch
    {
        get
        {
            for (int i = 0; i < _nests.Count; ++i)
            {
                if (_nests[i]._pEgg != null
                    && _nests[i]._pEgg._pState == Hatchery.Egg.eState.READY_TO_HATCH)
                {
                    return i;
                }
            }
            return -1;
        }
    }
    /// <summary>
    /// False when there is no instance, so callers can check it before the hatchery is created.
    /// </summary>
    public static bool _pHasNewContent
    {
        get { return (_pInstance != null && _pInstance._pIndexOfFirstNestWithEggReadyToHatch != -1); }
    }
    public bool _pWasLastNomballAwardedDuplicate { get; private set; }
    /// <summary>
    /// True from a resume until the delayed reload in Update has run.
    /// </summary>
    public bool _pIsLoadingFromPlayerPrefs { get { return _calculateOfflineAfterBackgrounding; } }
    #endregion

    #region event_handling_functions
    void Awake()
    {
        _pInstance = this;
        DontDestroyOnLoad(gameObject);

        // Every scene change drops eggs that have already hatched from their nests.
        SceneManager.activeSceneChanged += (Scene from, Scene to) => { CleanUpHatchedEggs(); };
    }

    void Update()
    {
        if (_calculateOfflineAfterBackgrounding)
        {
            // Time is only counted while a reload is pending; nest timers are frozen until it
            // runs.
            _backgroundedDelayTimer += Time.deltaTime;
            if (_backgroundedDelayTimer >= BACKGROUNDED_TIME_DELAY)
            {
                HandleSessionStart();
                _calculateOfflineAfterBackgrounding = false;
            }
        }
        else
        {
            for (int i = 0; i < _nests.Count; ++i)
            {
                _nests[i].Update(Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// The reload flag is set only on a resume that is not from an ad or a purchase, while the
    /// delay timer is reset on every resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Pauses caused by a full-screen ad or a purchase skip the save, and the flags
            // recorded here also make the matching resume skip the reload, so the in-memory state
            // is kept as it is.
            // A reload still pending from the last resume runs now, so the timers are brought up to
            // date before anything is saved.
            if (_calculateOfflineAfterBackgrounding)
            {
                HandleSessionStart();
                _calculateOfflineAfterBackgrounding = false;
            }
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            _isPausingForStore = PurchaseFacade._pInstance != null && PurchaseFacade._pInstance._pIsMakingPurchase;
            if (!_isPausingForAd && !_isPausingForStore)
            {
                PrepareForSessionEnd();
            }
        }
        else
        {
            if (!_isPausingForAd && !_isPausingForStore)
            {
                _calculateOfflineAfterBackgrounding = true;
            }
            _backgroundedDelayTimer = 0f;
        }
    }

    /// <summary>
    /// Also saves after any earlier pause save, so the quit moment becomes the stored last open
    /// time.
    /// </summary>
    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }
    #endregion

    #region player_prefs_functions
    private void SaveToPlayerPrefs()
    {
        // Stored with the default DateTime format and read back with TryParse; if it can't be
        // parsed on load, no offline time is applied.
        PlayerPrefs.SetString(PPK__LAST_OPEN_TIME, InternetTime._pFallbackNow.ToString());

        for (int i = 0; i < _nests.Count; ++i)
        {
            Hatchery.Egg egg = _nests[i]._pEgg;
            // Egg fields are only written for nests holding an egg, and older egg keys are left in
            // place; the has-egg flag is what decides whether they are read back.
            PlayerPrefs.SetInt(PPK_PREFIX__NEST__IS_UNLOCKED + i, _nests[i]._pIsUnlocked ? 1 : 0);
            PlayerPrefs.SetInt(PPK_PREFIX__NEST__HAS_EGG + i, egg == null ? 0 : 1);

            if (egg != null)
            {
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__STATE + i, (int)egg._pState);
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__CLICKS_LOVE + i, egg._pClicksLove);
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__CLICKS_HAPPINESS + i, egg._pClicksHappiness);
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__CLICKS_SILLINESS + i, egg._pClicksSilliness);
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__RARITY + i, (int)egg._pRarity);
                PlayerPrefs.SetInt(PPK_PREFIX__EGG__NOMBALL_ID + i, egg._pNomballID);
                // Timers are stored as seconds remaining, so the load step only has to subtract
                // the time the app was closed.
                PlayerPrefs.SetFloat(PPK_PREFIX__EGG__HATCH_TIMER + i, egg._pHatchTimerSeconds);
                PlayerPrefs.SetFloat(PPK_PREFIX__EGG__NURTURE_TIMER + i, egg._pNurtureTimerSeconds);
            }
        }

        PlayerPrefs.Save();
    }

    private void LoadFromPlayerPrefs()
    {
        // Stays 0 when no last open time was saved, so a first run loads the saved timers
        // unchanged.
        float secondsElapsedSinceAppLastOpen = 0f;
        DateTime parsedLastOpenTime;
        if (PlayerPrefs.HasKey(PPK__LAST_OPEN_TIME) && DateTime.TryParse(PlayerPrefs.GetString(PPK__LAST_OPEN_TIME), out parsedLastOpenTime))
        {
            secondsElapsedSinceAppLastOpen = (float)(InternetTime._pFallbackNow - parsedLastOpenTime).TotalSeconds;
            Log(string.Format("{0}: {1} = {2}", "LoadFromPlayerPrefs", "secondsElapsedSinceAppLastOpen", secondsElapsedSinceAppLastOpen));
        }

        for (int nestIndex = 0; nestIndex < GameData._pInstance._pMaxNestsInHatchery; ++nestIndex)
        {
            // A slot without a nest gets a new one with its handlers and ID; existing nests are
            // kept, so the handlers are attached only once per nest.
            _nests.SetCountAtLeast(nestIndex + 1);
            Hatchery.Nest nest = _nests[nestIndex];
            if (nest == null)
            {
                nest = new Hatchery.Nest();
                nest._OnEggHatched += Nest_OnEggHatched;
                nest._OnEggCleanedUp += Nest_OnEggCleanedUp;
                _nests[nestIndex] = nest;
                nest._pID = nestIndex;
            }

            // PlayerPrefs.GetInt returns 0 for a missing key, so with an initial unlocked count of
            // 2, nests 0 and 1 are always unlocked and the others only if saved as unlocked.
            nest._pIsUnlocked =
                nestIndex < GameData._pInstance._pInitialUnlockedNestsInHatchery
                || PlayerPrefs.GetInt(PPK_PREFIX__NEST__IS_UNLOCKED + nestIndex) == 1;
            Log(string.Format("Nest {0}: {1} = {2}", nestIndex, "_pIsUnlocked", nest._pIsUnlocked));

            Hatchery.Egg egg = null;

            if (PlayerPrefs.GetInt(PPK_PREFIX__NEST__HAS_EGG + nestIndex) == 1)
            {
                // A missing key reads as 0 and is cast to the enum like any other stored value.
                Hatchery.Egg.eState state = (Hatchery.Egg.eState)PlayerPrefs.GetInt(PPK_PREFIX__EGG__STATE + nestIndex);

                float hatchTimer = PlayerPrefs.GetFloat(PPK_PREFIX__EGG__HATCH_TIMER + nestIndex);
                float nurtureTimer = PlayerPrefs.GetFloat(PPK_PREFIX__EGG__NURTURE_TIMER + nestIndex);
                float remainingHatchTime = Hatchery.Egg.GetTimeRemainingOnHatchTimerAfterTimeElapsed(secondsElapsedSinceAppLastOpen, hatchTimer, nurtureTimer);
                // For example, a nurture timer of 30 seconds after 100 seconds away becomes max(0,
                // -70) = 0.
                float remainingNurtureTime = Mathf.Max(0f, nurtureTimer - secondsElapsedSinceAppLastOpen);

                // Only a brooding egg whose hatch timer has fully run out moves to READY_TO_HATCH;
                // other states are loaded as saved.
                if (state == Hatchery.Egg.eState.BROODING && remainingHatchTime == 0f)
                {
                    state = Hatchery.Egg.eState.READY_TO_HATCH;
                }

                // The egg already in the nest is reused when there is one, and otherwise a new egg
                // is created.
                egg = nest._pEgg ?? new Hatchery.Egg();
                egg._pState = state;
                egg._pClicksLove = PlayerPrefs.GetInt(PPK_PREFIX__EGG__CLICKS_LOVE + nestIndex);
                egg._pClicksHappiness = PlayerPrefs.GetInt(PPK_PREFIX__EGG__CLICKS_HAPPINESS + nestIndex);
                egg._pClicksSilliness = PlayerPrefs.GetInt(PPK_PREFIX__EGG__CLICKS_SILLINESS + nestIndex);
                egg._pRarity = (GameDefines.eRarity)PlayerPrefs.GetInt(PPK_PREFIX__EGG__RARITY + nestIndex);
                egg._pNomballID = PlayerPrefs.GetInt(PPK_PREFIX__EGG__NOMBALL_ID + nestIndex);
                egg._pHatchTimerSeconds = remainingHatchTime;
                egg._pNurtureTimerSeconds = remainingNurtureTime;

                Log("Egg:");
                Log(string.Format("   {0}: {1}", "_pState", egg._pState));
                Log(string.Format("   {0}: {1}", "_pRarity", egg._pRarity));
                Log(string.Format("   {0}: {1}", "_pNomballID", egg._pNomballID));
                Log(string.Format("   {0}: {1}", "_pHatchTimerSeconds", egg._pHatchTimerSeconds));
                Log(string.Format("   {0}: {1}", "_pNurtureTimerSeconds", egg._pNurtureTimerSeconds));
            }

            // A nest with no saved egg is set to null here, which drops any egg it held in memory.
            nest._pEgg = egg;
        }
    }
    #endregion

    #region process_functions
    [ContextMenu("HandleSessionStart")]
    private void HandleSessionStart()
    {
        Log("HandleSessionStart");
        LoadFromPlayerPrefs();
    }

    [ContextMenu("PrepareForSessionEnd")]
    private void PrepareForSessionEnd()
    {
        Log("PrepareForSessionEnd");
        SaveToPlayerPrefs();

        // Finds the smallest estimated hatch time among brooding eggs: with eggs at 120 and 45
        // seconds, the notification is set for 45 seconds, shown as 00:00:45.
        float minTime = float.MaxValue;
        foreach (var nest in _nests)
        {
            if (nest._pEgg != null
                && nest._pEgg._pState == Hatchery.Egg.eState.BROODING
                && nest._pEgg._pEstimatedTimeUntilHatch < minTime)
            {
                minTime = nest._pEgg._pEstimatedTimeUntilHatch;
            }
        }

        // With no brooding egg, minTime stays at float.MaxValue and nothing is scheduled.
        if (!_hasSchedulesNotificaitonsThisSession && minTime != float.MaxValue)
        {
            Log("Scheduling hatch notification in " + TimeSpan.FromSeconds(minTime));
            _hasSchedulesNotificaitonsThisSession = true;
            ProjectNotifications.ScheduleLocalPushNotification(ProjectNotifications.eNotificationType.EGG_READY_TO_HATCH, TimeSpan.FromSeconds(minTime));
        }
    }

    public Hatchery.Nest GetNest(int index)
    {
        // The index must be between 0 and _pNumNests - 1; the list indexer throws otherwise.
        return _nests[index];
    }

    /// <summary>
    /// Expects the nest to still hold its egg, because the nomball ID is read from it.
    /// </summary>
    private void Nest_OnEggHatched(Hatchery.Nest nest)
    {
        // Award the nomball if the player doesn't have it yet, otherwise award a bunch of nomball shards
        if (!ControllerNomballs._pInstance.HasNomball(nest._pEgg._pNomballID))
        {
            Log(string.Format("Player does not already have nomball with ID {0}: adding", nest._pEgg._pNomballID));
            _pWasLastNomballAwardedDuplicate = false;
            ControllerNomballs._pInstance.AddNomball(nest._pEgg._pNomballID);
        }
        else
        {
            Log(string.Format("Player already has nomball with ID {0}: awarding shards", nest._pEgg._pNomballID));
            _pWasLastNomballAwardedDuplicate = true;
            // A duplicate always adds one shard for that nomball, and the flag lets callers see
            // which of the two outcomes the last hatch gave.
            ControllerNomballs._pInstance.AddShards(nest._pEgg._pNomballID, 1);
        }
    }

    private void Nest_OnEggCleanedUp(Hatchery.Nest nest)
    {
        // Called by a nest's cleaned-up event to empty that nest.
        nest._pEgg = null;
    }

    public void CleanUpHatchedEggs()
    {
        Log("CleanUpHatchedEggs");
        foreach (var nest in _nests)
        {
            // Only eggs that are HATCHED are removed; eggs brooding or ready to hatch stay.
            if (nest._pEgg != null && nest._pEgg._pState == Hatchery.Egg.eState.HATCHED)
            {
                nest._pEgg = null;
            }
        }
    }

    // Logging
    static void Log(object message)
    {
        Debug.Log(DEBUG_LOG_PREFIX + message);
    }
    #endregion

    #region initialisation
    /// <summary>
    /// Loading runs synchronously, so the state is already FINISHED by the time
    /// OnUpdateInitialising is first polled.
    /// </summary>
    public void OnStartInitialising()
    {
        _pInitialisationState = InitialisationState.INITIALISING;
        HandleSessionStart();
        _pInitialisationState = InitialisationState.FINISHED;
    }

    public InitialisationState OnUpdateInitialising()
    {
        return _pInitialisationState;
    }
    #endregion
}
