/*
 * Runs a repeating free chest as a state machine. The chest stays NOT_UNLOCKED until the
 * DAILY_PRESENT feature is permitted, then waits until no other screen flow is active before
 * showing its popup and starting the countdown. FixedUpdate compares the elapsed internet time
 * with the configured duration and moves the chest to READY_TO_CLAIM. Claiming gives crates, and
 * after a five-second delay the countdown starts again. The state and start time are written to
 * PlayerPrefs on pause and quit, and read back on Start and half a second after each resume;
 * static properties expose the registered instance.
 */
using System;
using UnityEngine;

public class ControllerTimedChest : MonoBehaviour
{
    #region ENUMS
    public enum eState
    {
        NOT_UNLOCKED, //Not seen at game-start.
        SHOW_FOR_FIRST_TIME, //Seen, but now the timer starts.
        COUNTING_DOWN,
        READY_TO_CLAIM,
        COLLECTION_DELAY_BEFORE_NEXT,
        NUM_STATES
    }
    #endregion
    #region PROPERTIES
    /// <summary>
    /// The remaining time is the duration minus the elapsed time, shown in light blue. With no
    /// instance, or outside COUNTING_DOWN, a zero span is formatted instead.
    /// </summary>
    public static string _pTimeTillOpenString
    {
        get
        {
            if (_instance == null)
                return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0));

            if (_instance._stateCurrent != eState.COUNTING_DOWN)
                return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0));

            return GameDefines.GlobalDefines.TimeSpanToFormattedString(_instance._timeSpanBeforeOpen.Subtract(_instance._timeSinceStart), new Color(0.7f,0.9f,1.0f));
        }
    }
    public static bool _pShouldShowChest
    {
        get
        {
            if (_instance == null)
                return false;
            return _instance._stateCurrent != eState.NOT_UNLOCKED;
        }
    }
    /// <summary>
    /// In the half-second after a resume the chest reports itself as counting down and not
    /// claimable, so nothing can be claimed before the saved state has been reloaded.
    /// </summary>
    public static bool _pCanClaimChest
    {
        get 
        {
            if (_instance == null)
                return false;
            if (_instance._calculateOfflineAfterBackgrounding)
                return false;
            return _instance._stateCurrent == eState.READY_TO_CLAIM;
        }
    }
    public static bool _pCountingDown
    {
        get 
        {
            if (_instance == null)
                return false;
            if (_instance._calculateOfflineAfterBackgrounding)
                return true;
            return _instance._stateCurrent == eState.COUNTING_DOWN;
        }
    }
    #endregion
    #region DEFINES
    private const string DEBUG_LOG_PREFIX = "ControllerTimedChest - ";
    private const string SAVE_KEY_STATE = "TC_S";
    private const string SAVE_KEY_TIME_STARTED = "TC_TS";
    private const string FORMAT_TIMESPAN_PRINT = @"hh\:mm\:ss";
    private const string ZERO_TIME_STRING =  @"00:00:00";
    /// <summary>
    /// Seconds spent in COLLECTION_DELAY_BEFORE_NEXT, measured with _timerState, before the next
    /// countdown begins.
    /// </summary>
    private const float TIME_DELAY_BEFORE_NEXT = 5.0f; //If you keep claiming, then there is a delay.
    private const int NUM_CRATES_TO_GIVE = 1;
    /// <summary>
    /// Seconds to wait after a resume before the saved state is reloaded.
    /// </summary>
    private const float BACKGROUNDED_TIME_DELAY = 0.5f;
    #endregion
    #region MEMBERS

    private static ControllerTimedChest _instance = null;

    private bool _displayPopUpWhenPossible = false;
    /// <summary>
    /// Seconds since the last SwitchToState, which resets it to zero. Update advances it, except
    /// while waiting after a resume.
    /// </summary>
    private float _timerState;
    private eState _stateCurrent;
    private DateTime _timeStarted; //Based off internet time
    /// <summary>
    /// Recomputed in each FixedUpdate from the start time, so it reflects real time that passed
    /// even while the app was closed.
    /// </summary>
    private TimeSpan _timeSinceStart;

    private TimeSpan _timeSpanBeforeOpen;

    public static System.Action _OnCountDownStarted;
    public static System.Action _OnCountDownFinished;

    private float _backgroundedDelayTimer = 0.0f;
    private bool _calculateOfflineAfterBackgrounding = false;
    #endregion
    #region MONOBEHAVIOUR_METHODS
    /// <summary>
    /// Only the first instance registers as _instance, but every instance subscribes to the claim
    /// and accept events.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
            _instance = this;

        TimedChestHandler._OnClaimedChest +=OnClaimedPrize;
        ScreenTimedChest._OnAccepted += OnAcceptedFirstShow;
    }
    /// <summary>
    /// The duration is read after HandleSessionStart has restored the state. Without GameData it
    /// stays zero, so any countdown ends on the first FixedUpdate.
    /// </summary>
    void Start () 
    {
        DontDestroyOnLoad(gameObject);
        HandleSessionStart();
        AddDebugMenu();

        if(GameData._pInstance!=null)
            _timeSpanBeforeOpen = new TimeSpan(0, 0, GameData._pInstance._timedChestTimeSeconds);
    }
	
	void Update () 
    {
        // After a resume, all per-frame work waits BACKGROUNDED_TIME_DELAY seconds, and then the
        // saved state is reloaded once.
        if(_calculateOfflineAfterBackgrounding)
        {
            _backgroundedDelayTimer+=Time.deltaTime;
            if(_backgroundedDelayTimer>=BACKGROUNDED_TIME_DELAY)
            {            
                HandleSessionStart();
                _calculateOfflineAfterBackgrounding = false;
            }
            return;
        }

        _timerState+=Time.deltaTime;

        
        // The popup waits until the merge board is set up and at most one screen flow is active.
        // The flag keeps the popup pending across frames until then.
        if (_displayPopUpWhenPossible)
        {
            if(MergeManager._pInstance != null && MergeManager._pInstance._pSetUp && Facades<ScreenFacade>.Instance != null && !Facades<ScreenFacade>.Instance._pMoreThanOneFlowActive)
            {//The tutorial may have been active when this got switched to first time. Keep waiting till that completes/shuts down.
                SwitchToState(eState.COUNTING_DOWN);
                ScreenTimedChest.Show();//Show the screen
                _displayPopUpWhenPossible = false;
            }             
        }        

        switch(_stateCurrent)
        {
            case eState.NOT_UNLOCKED:
            {
                // This check runs every frame until the permission is granted. The switch that
                // follows only raises the pending-popup flag.
                if (!GameFeaturePermissions.CheckPermission(eFeature.DAILY_PRESENT))
                    return;//Don't unlock till we see this screen, which is triggered by levelling up.

                SwitchToState(eState.SHOW_FOR_FIRST_TIME);
                break;
            }                
            case eState.COLLECTION_DELAY_BEFORE_NEXT:
            {
                // SwitchToState zeroed _timerState on entry, so this waits five seconds after the
                // claim before restarting the countdown.
                if (_timerState< TIME_DELAY_BEFORE_NEXT)
                    return;
                //After weve been claimed, restart timer.
                SwitchToState(eState.COUNTING_DOWN);
                break;
            }
                
            case eState.COUNTING_DOWN:break;
            case eState.READY_TO_CLAIM:break;                
        }      
    }

    void FixedUpdate()
    { 
        if(_calculateOfflineAfterBackgrounding)
        { 
            return; 
        } 

        switch(_stateCurrent)
        {
            // Elapsed time is internet wall-clock time, not summed frame time. With a one-hour
            // duration started at 10:00, the chest becomes ready at the first FixedUpdate at or
            // after 11:00.
            case eState.COUNTING_DOWN:
            {
               //Tick down towards the next chest.
               _timeSinceStart = PrinoLix.InternetTime._pFallbackNow-_timeStarted;
                if (_timeSpanBeforeOpen.Subtract(_timeSinceStart).TotalSeconds <= 0.0)
                    SwitchToState(eState.READY_TO_CLAIM);
                
                break;
            }
           
            case eState.COLLECTION_DELAY_BEFORE_NEXT:break;
            case eState.READY_TO_CLAIM:break;                
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;

        TimedChestHandler._OnClaimedChest -=OnClaimedPrize;
        ScreenTimedChest._OnAccepted -= OnAcceptedFirstShow;
    }

    private void OnApplicationPause(bool pause)
    {
        // Unity passes false on resume. The reload is deferred to Update instead of being done
        // here; on pause the state is saved.
        if(!pause)
        {
            _calculateOfflineAfterBackgrounding = true;
            _backgroundedDelayTimer = 0.0f;
            return;
        }
        PrepareForSessionEnd();
    }
    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }
    #endregion
    #region CUSTOM_METHODS
    /// <summary>
    /// Entering COUNTING_DOWN restarts the countdown from the current internet time and notifies
    /// listeners. Entering READY_TO_CLAIM plays a sound and notifies listeners. SHOW_FOR_FIRST_TIME
    /// only raises the popup flag, and every state resets _timerState.
    /// </summary>
    private void SwitchToState(eState newState)
    {
        _stateCurrent = newState;
        _timerState = 0.0f;

        switch(_stateCurrent)
        {
            case eState.SHOW_FOR_FIRST_TIME:
                //Reduce button/feature chaos
                _displayPopUpWhenPossible = true;
                break;
            case eState.COUNTING_DOWN:
                _timeStarted = PrinoLix.InternetTime._pFallbackNow;
                _timeSinceStart = PrinoLix.InternetTime._pFallbackNow-_timeStarted;
                if(_OnCountDownStarted!=null)
                    _OnCountDownStarted();
                break;
            case eState.READY_TO_CLAIM:
                if(SoundFacade._pExists)
                    SoundFacade._pInstance.PlayOneShotSFX("GameChestPop");
                if(_OnCountDownFinished!=null)
                    _OnCountDownFinished();
                break;               
        }
    }
    /// <summary>
    /// Gives one crate, or two with an active subscription, and then enters the collection delay.
    /// </summary>
    private void OnClaimedPrize() //From Screen
    {
        if(SoundFacade._pExists)
            SoundFacade._pInstance.PlayOneShotSFX("GameChestOpen");
        int numberToGive = NUM_CRATES_TO_GIVE;
        if(ControllerSubscription._pInstance!=null && ControllerSubscription._pInstance._pIsPurchased)
            ++numberToGive;
        if(MergeManager._pInstance!=null )
            MergeManager._pInstance.GiveTimedChestCrates(numberToGive, eEventReasonNomCreate.FREE);
        SwitchToState(eState.COLLECTION_DELAY_BEFORE_NEXT);
    }

    /// <summary>
    /// The first show's OK: the countdown the popup shows runs from now, is saved and its reminder scheduled.
    /// </summary>
    private void OnAcceptedFirstShow()
    {
        SwitchToState(eState.COUNTING_DOWN);
        // Saving immediately keeps the new countdown in PlayerPrefs even if the app quits before
        // its next pause.
        PrepareForSessionEnd();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// With no saved state the chest keeps the enum's default, NOT_UNLOCKED. A restored
    /// COUNTING_DOWN first restarts from now inside SwitchToState, which fires _OnCountDownStarted.
    /// The saved start time then replaces that value, so the countdown continues from where it was.
    /// </summary>
    private void HandleSessionStart()
    {
        
        Debug.Log(DEBUG_LOG_PREFIX+"Looking Up Saved Data On Session Start");
        if(!PlayerPrefs.HasKey(SAVE_KEY_STATE))
        {
            Debug.Log(DEBUG_LOG_PREFIX+"No data found, this must be our first game session.");
            return;        
        }            
        SwitchToState((eState)PlayerPrefs.GetInt(SAVE_KEY_STATE));
        Debug.Log(DEBUG_LOG_PREFIX+"State on last session end was: "+_stateCurrent);
        if (_stateCurrent == eState.COUNTING_DOWN)
        {
            // Parsing uses the current culture, as DateTime.ToString does on save; a value that
            // no longer parses is treated as no saved start time.
            if (PlayerPrefs.HasKey(SAVE_KEY_TIME_STARTED) && DateTime.TryParse(PlayerPrefs.GetString(SAVE_KEY_TIME_STARTED), out _timeStarted))
            {
                _timeSinceStart = PrinoLix.InternetTime._pFallbackNow - _timeStarted;
            }
            else
            {
                // With no usable saved start time, the countdown begins again from now.
                _timeStarted = PrinoLix.InternetTime._pFallbackNow;
            }
        }
    }
    private void PrepareForSessionEnd()
    {
        Debug.Log(DEBUG_LOG_PREFIX+"Preparing for session end");

        PlayerPrefs.SetInt(SAVE_KEY_STATE, (int)_stateCurrent);  
        // The start time is saved and a notification scheduled only while counting down; every
        // other state saves just its number.
        if(_stateCurrent == eState.COUNTING_DOWN)//We save time started to figure how long the user had been counting down when they expired.
        {
            string deltaData = _timeStarted.ToString();
            PlayerPrefs.SetString(SAVE_KEY_TIME_STARTED, deltaData);

            // The notification uses a fixed 24 hours from the start, independent of
            // _timeSpanBeforeOpen, rounded up to whole hours. A start 20.5 hours ago leaves 3.5
            // hours, which is scheduled as 4.
            DateTime nextRefillDateTime = _timeStarted + new TimeSpan(24, 0, 0);//24 hours
            TimeSpan delta = nextRefillDateTime - PrinoLix.InternetTime._pFallbackNow;//That delta will be used for our local push notification.
            Debug.Log(DEBUG_LOG_PREFIX+"The Chest Will be ready in "+delta.TotalHours+ " hours");          
            ProjectNotifications.ScheduleLocalPushNotification(ProjectNotifications.eNotificationType.TIMED_CHEST_READY, Mathf.CeilToInt((float)delta.TotalHours));
            Debug.Log(DEBUG_LOG_PREFIX+"A Notification has been scheduled.");
        }
        
    }

    /// <summary>
    /// ADD CHEST works only while the chest is NOT_UNLOCKED. CLEAR TIME makes the chest claimable
    /// at once, and DROP RED GIFT sets MergeManager's _pGiftAdCounter to zero.
    /// </summary>
    private void AddDebugMenu()
    {
        MirevexDebugMenu mirevexDebugMenu = new MirevexDebugMenu("TIMED CHEST");
        mirevexDebugMenu.AddButton(new MirevexDebugMenuButton(mirevexDebugMenu, "ADD CHEST",() =>
        {
            if(_stateCurrent!=eState.NOT_UNLOCKED)//Already shown once.
                return;
            SwitchToState(eState.SHOW_FOR_FIRST_TIME);
        }));        
        mirevexDebugMenu.AddButton(new MirevexDebugMenuButton(mirevexDebugMenu, "CLEAR TIME",() =>
        {            
            SwitchToState(eState.READY_TO_CLAIM);
        }));        
        mirevexDebugMenu.AddButton(new MirevexDebugMenuButton(mirevexDebugMenu, "DROP RED GIFT",() =>
        {           
            if(MergeManager._pInstance != null)
            {
                MergeManager._pInstance._pGiftAdCounter = 0;
            }           
        }));
        MirevexDebugMenuManager.RegisterRootDebugMenu(mirevexDebugMenu);
    }
    #endregion
    #region GETTERS_AND_SETTERS
    #endregion
}
