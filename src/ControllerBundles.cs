/*
 * Tracks the shop's timed bundle offers: bundles tied to levels, a two-stage welcome offer and a
 * super offer. It decides when each popup goes over the in-room screen and keeps their state
 * across sessions in PlayerPrefs. A scene change queues the bundle set for the new level.
 * FixedUpdate expires bundles by comparing elapsed time with each bundle's hours, and Update
 * raises popups only after HandleSessionStart has loaded saved state. Purchases arrive through
 * CheckBundlesPurchased, once the purchase facade initialises, and through RemoveBundle.
 * PrepareForSessionEnd saves on pause and quit, and HandleSessionStart reloads on resume unless
 * the pause was for a full-screen ad.
 */
using PrinoLix;
using PrinoLix.Purchasing;
using PrinoLix.Ft;
using PrinoLix.Ads;
using PrinoLix.Dev;
using GameDefines;

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used as a single scene instance reached through _pInstance. The static helpers HasPurchased,
/// GetLevelBundleExpiryTime and _pTimeTillWelcomeExpire read that instance's state.
/// </summary>
public class ControllerBundles : InitialisationObject
{
    public enum eBundleItem
    {
        GEMS = 0,
        REGULAR_GIFT,
        PREMIUM_GIFT,
        DAILY_GIFT,
        SPEED_BOOST_ACTUALLY_DOUBLE_GOLD,
        EARNINGS,
        NO_ADS
    }

    /// <summary>
    /// Values are saved as their int under SAVE_PREFS_WELCOME_BUNDLE_STATE and cast back on load,
    /// so reordering or inserting members would misread saved progress. SwitchWelcomeBundleState
    /// moves BUNDLE_1 to WAITING_FOR_BUNDLE_2, then to BUNDLE_2, then to FINISHED as each timer
    /// runs out.
    /// </summary>
    public enum eWelcomeBundleState
    {
        NONE = 0,
        BUNDLE_1,
        WAITING_FOR_BUNDLE_2,
        BUNDLE_2,
        FINISHED
    }

    private const string DEBUG_LOG_PREFIX = "[ControllerBundles] ";

    private static ControllerBundles _instance = null;

    /// <summary>
    /// PlayerPrefs keys. Changing one means a value saved under the old key is no longer read.
    /// </summary>
    const string SAVE_PREFS_LEVEL_BUNDLES = "SPLBS";
    const string SAVE_PREFS_CURRENT_WELCOME_BUNDLE = "SPCWB";
    const string SAVE_PREFS_WELCOME_BUNDLE_TIME_STARTED = "WBTS";
    const string SAVE_PREFS_WELCOME_BUNDLE_STATE = "WBS";

    const string ZERO_TIME_STRING = "00:00:00";

    const string PREFS_KEY_LEVELBUNDLE_NEW = "PKLBN";

    const string SAVE_PREFS_SUPER_BUNDLE_PURCHASED = "SPSBP";
    const string SAVE_PREFS_GOLD_STATUE_BUNDLE_PURCHASED = "SPGSBP";
    const string SAVE_PREFS_OFFLINE_DELAY_TIME = "SPODT";

    /// <summary>
    /// Holds the bundle most recently queued by a level change, and ShowLevelBundle checks it for
    /// purchase. It is not cleared when that bundle expires or is bought.
    /// </summary>
    Bundle _currentLevelBundle;
    /// <summary>
    /// Parallel lists: entry i of _queuedLevelBundlesTimeStamps is the DateTime.ToString() text of
    /// when entry i of _queuedLevelBundles became available. Every add and remove touches both
    /// lists at the same index, and the timers rely on that alignment.
    /// </summary>
    List<Bundle> _queuedLevelBundles = new List<Bundle>();
    List<string> _queuedLevelBundlesTimeStamps = new List<string>();
    /// <summary>
    /// Product ids known to be bought, filled by CheckBundlesPurchased and RemoveBundle and read by
    /// the popups through HasPurchased. The list is not persisted, so it is rebuilt from the
    /// purchase facade each run.
    /// </summary>
    List<string> _purchasedBundleIds = new List<string>();

    /// <summary>
    /// _welcomeTimeStarted is when the current welcome stage began, and _welcomeTimeSinceStart is
    /// refreshed each FixedUpdate. _welcomeExpiryTime is the stage's length: the bundle's hours, or
    /// the delay before bundle 2 while waiting.
    /// </summary>
    TimeSpan _welcomeExpiryTime;
    DateTime _welcomeTimeStarted;
    TimeSpan _welcomeTimeSinceStart;
    eWelcomeBundleState _welcomeBundleState;

    /// <summary>
    /// Set on pause when a full-screen ad is showing. It keeps the session alive through that
    /// pause, so timers and popup flags are not reloaded on resume.
    /// </summary>
    bool _isPausingForAd = false;

    /// <summary>
    /// Persisted through the _pNewLevelBundle setter and restored in Awake.
    /// </summary>
    bool _newLevelBundle;

    Bundle _previousLevelBundle;
    
    //Events
    public Action _OnWelcomeBundleExpired;

    public Action<Bundle> _OnLevelBundleAdded;
    public Action<Bundle> _OnLevelBundleRemoved;

    public Action _OnSuperBundleActive;

    /// <summary>
    /// False until HandleSessionStart completes, and while false Update and FixedUpdate do nothing.
    /// It also stays false when GameData or the premium shop permission is missing at session
    /// start.
    /// </summary>
    bool _hasDoneSessionStart = false;
    Bundle _currentWelcomeBundle = null;
    /// <summary>
    /// Reset at each session start, so the welcome popup is raised at most once per session.
    /// </summary>
    bool _hasShownWelcomeLevelBundle = false;
    bool _canShowSecondWelcomeBundle = false;

    /// <summary>
    /// Set when a level change queues a bundle and cleared only once the popup is actually shown,
    /// so the show is retried each frame until conditions allow.
    /// </summary>
    bool _showLevelBundle = false;

    /// <summary>
    /// Decided at session start from the time spent offline. ShowWelcomeLevelBundle does nothing
    /// while it is false.
    /// </summary>
    bool _shouldShowWelcomeBundlePopUp = false;

    /// <summary>
    /// Only _isSuperBundlePurchased is persisted. _isSuperBundleActive starts false for each
    /// controller and is set after the first attempt, so the super popup is tried once per
    /// controller lifetime while unbought.
    /// </summary>
    bool _isSuperBundlePurchased = false;
    bool _isSuperBundleActive = false;

    bool _isGoldStatueBundlePurchased = false;

    /// <summary>
    /// Lets CheckBundlesPurchased do its work once, however often the initialised event fires.
    /// </summary>
    bool _hasCheckedBundlesPurchased = false;

    public static ControllerBundles _pInstance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Remaining welcome time as formatted text: the stage length minus the elapsed time, both
    /// refreshed in FixedUpdate. For example, a 48-hour bundle started 10 hours ago gives 38 hours.
    /// Returns the zero string when no controller exists.
    /// </summary>
    public static string _pTimeTillWelcomeExpire
    {
        get
        {
            if (_pInstance == null)
            {
                return ZERO_TIME_STRING;
            }

            return GlobalDefines.TimeSpanToFormattedString(_pInstance._welcomeExpiryTime.Subtract(_pInstance._welcomeTimeSinceStart), GlobalDefines._bundleTimeColour);
        }
    }

    public bool _pHasLevelBundle
    {
        get
        {
            return _currentLevelBundle != null;
        }
    }

    public bool _pNewLevelBundle
    {
        get { return _newLevelBundle; }
        // Writes 1 or 0 to PlayerPrefs at once without calling PlayerPrefs.Save; the flush happens
        // at the next Save elsewhere.
        set
        {
            _newLevelBundle = value;
            PlayerPrefs.SetInt(PREFS_KEY_LEVELBUNDLE_NEW, _newLevelBundle ? 1 : 0);
        }
    }

    public Bundle _pCurrentLevelBundle
    {
        get { return _currentLevelBundle; }
    }

    public Bundle _pCurrentWelcomeBundle
    {
        get { return _currentWelcomeBundle; }
    }

    public List<Bundle> _pQueuedLevelBundles
    {
        get { return _queuedLevelBundles; }
    }

    public bool _pIsSuperBundleActive
    {
        get { return _isSuperBundleActive; }
    }

    public bool _pIsGoldStatueBundlePurchased
    {
        get { return _isGoldStatueBundlePurchased; }
    }

    /// <summary>
    /// startInitialising goes straight to FINISHED, so this is true as soon as initialisation has
    /// been started.
    /// </summary>
    bool _pIsInitialised
    {
        get
        {
            return _currentState == InitialisationState.FINISHED;
        }
    }
    

    /// <summary>
    /// Checks only the in-memory id list. Until the purchase facade has initialised or RemoveBundle
    /// has run, it returns false for every id. It reads through _pInstance, so a live controller is
    /// required.
    /// </summary>
    public static bool HasPurchased(string productId)
    {
        if (_pInstance._purchasedBundleIds == null)
        {
            return false;
        }

        if (_pInstance._purchasedBundleIds.Count == 0)
        {
            return false;
        }

        return _pInstance._purchasedBundleIds.Contains(productId);
    }

    /// <summary>
    /// Has no asynchronous work: the state passes through INITIALISING and ends at FINISHED in the
    /// same call.
    /// </summary>
    public override void startInitialising()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "startInitialising");
        _currentState = InitialisationState.INITIALISING;
        _currentState = InitialisationState.FINISHED;
    }

    /// <summary>
    /// Keeps the first instance as the singleton. It subscribes to scene-change completion, which
    /// queues level bundles, and to purchase-facade initialisation, which gathers purchased ids;
    /// OnDestroy removes both handlers.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if(_instance == null)
        {
            _instance = this;
        }

        ControllerEnviroMill._OnSceneChangeComplete += OnLevelChanged;

        PurchaseFacade._pOnInitialised += CheckBundlesPurchased;

        if (PlayerPrefs.HasKey(PREFS_KEY_LEVELBUNDLE_NEW))
        {
            int _currentSaveState = PlayerPrefs.GetInt(PREFS_KEY_LEVELBUNDLE_NEW, 0);
            _newLevelBundle = (_currentSaveState == 0 ? false : true);
        }
        else
        {
            _newLevelBundle = false;
        }
    }

    void Start()
    {
        // Loads saved bundle state. Per-frame work stays idle until this succeeds.
        HandleSessionStart();
    }

    void Update()
    {
        // Popups and the welcome start check wait while the FTUE is active, but the timers in
        // FixedUpdate keep running.
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (_hasDoneSessionStart && _pIsInitialised)
        {
            // The welcome stage is advanced first, so ShowWelcomeLevelBundle picks the bundle for
            // the updated stage in the same frame.
            CheckForWelcomeBundleStart();
            ShowWelcomeLevelBundle();
            ShowLevelBundle();
            UpdateSuperBundle();
        }
    }

    void FixedUpdate()
    {
        if(!_hasDoneSessionStart)
        {
            return;
        }

        UpdateLevelBundleTimer();
        UpdateWelcomebundleTimer();
    }

    /// <summary>
    /// Timestamps are stored as DateTime.ToString() text and parsed back with DateTime.TryParse, so
    /// both use the current culture. A value that no longer parses restarts the bundle's clock from
    /// now, as a newly queued bundle does.
    /// </summary>
    DateTime GetLevelBundleTimeStamp(int index)
    {
        DateTime levelBundleTimeStamp;
        if (!DateTime.TryParse(_queuedLevelBundlesTimeStamps[index], out levelBundleTimeStamp))
        {
            levelBundleTimeStamp = InternetTime._pFallbackNow;
            _queuedLevelBundlesTimeStamps[index] = levelBundleTimeStamp.ToString();
        }
        return levelBundleTimeStamp;
    }

    /// <summary>
    /// With stacking, every queued bundle counts down from its own timestamp; without it, only the
    /// head does and the rest wait. A bundle expires when its hours minus the elapsed time is at or
    /// below zero. For example, a 24-hour bundle queued 25 hours ago gives -1 hour and is removed.
    /// </summary>
    void UpdateLevelBundleTimer()
    {
        if (_queuedLevelBundles != null && _queuedLevelBundles.Count > 0)
        {
            if (GameData._pInstance._pStackLevelBundles)
            {
                for (int i = 0; i < _queuedLevelBundlesTimeStamps.Count; i++)
                {
                    TimeSpan elapsedSinceLevelBundleWasAvailable = InternetTime._pFallbackNow - GetLevelBundleTimeStamp(i);
                    TimeSpan bundleExpiresIn = new TimeSpan(_queuedLevelBundles[i]._pHours, 0, 0);
                    if (bundleExpiresIn.Subtract(elapsedSinceLevelBundleWasAvailable).TotalSeconds <= 0)
                    {
                        RemoveCurrentLevelBundle(_queuedLevelBundles[i]);
                    }
                }
            }
            else
            {
                // Only the head is timed. RemoveCurrentLevelBundle restarts the next head's clock
                // from now, so queued bundles run one after another.
                TimeSpan elapsedSinceLevelBundleWasAvailable = InternetTime._pFallbackNow - GetLevelBundleTimeStamp(0);
                {
                    TimeSpan bundleExpiresIn = new TimeSpan(_queuedLevelBundles[0]._pHours, 0, 0);
                    if (bundleExpiresIn.Subtract(elapsedSinceLevelBundleWasAvailable).TotalSeconds <= 0)
                    {
                        RemoveCurrentLevelBundle(_queuedLevelBundles[0]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs while a welcome bundle is live or during the wait before bundle 2, and recomputes the
    /// stage length every step. When WAITING_FOR_BUNDLE_2 switches to BUNDLE_2, neither condition
    /// holds. The timer then stops until ShowWelcomeLevelBundle sets bundle 2, which restarts the
    /// clock.
    /// </summary>
    void UpdateWelcomebundleTimer()
    {
        if (_currentWelcomeBundle != null || _welcomeBundleState == eWelcomeBundleState.WAITING_FOR_BUNDLE_2)
        {
            _welcomeTimeSinceStart = InternetTime._pFallbackNow - _welcomeTimeStarted;
            _welcomeExpiryTime = new TimeSpan(_currentWelcomeBundle != null ? _currentWelcomeBundle._pHours : GameData._pInstance._pWelcomeBundle2HourDelay, 0, 0);

            if (_welcomeExpiryTime.Subtract(_welcomeTimeSinceStart).TotalSeconds <= 0)
            {
                SwitchWelcomeBundleState();
            }
        }
    }

    /// <summary>
    /// Puts the welcome offer back to stage 1 and tries to show it at once. The clock restarts only
    /// if bundle 1 is not already current. The popup still goes through every check in
    /// ShowWelcomeLevelBundle, including the once-per-session flag.
    /// </summary>
    public void ForceShowWelcomeBundle()
    {
        if(GameData._pInstance != null)
        {
            _welcomeBundleState = eWelcomeBundleState.BUNDLE_1;
            SetWelcomeBundle(GameData._pInstance._bundles._pWelcomeBundle1InGame);
            _shouldShowWelcomeBundlePopUp = true;

            ShowWelcomeLevelBundle();
        }
    }

    /// <summary>
    /// Returns early until the facade exists and reports initialised and GameData exists, and runs
    /// again only when the event fires again. It records the bought ids among the configured
    /// products. Bought level bundles are dropped from the queue together with their timestamps.
    /// </summary>
    void CheckBundlesPurchased()
    {
        if (_hasCheckedBundlesPurchased)
        {
            return;
        }

        if (PurchaseFacade._pInstance == null)
        {
            return;
        }

        if (!PurchaseFacade._pInstance._pIsInitialised)
        {
            return;
        }

        if (GameData._pInstance == null)
        {
            return;
        }

        GameData gameData = GameData._pInstance;
        PurchaseFacade purchaseFacade = (PurchaseFacade)PurchaseFacade._pInstance;

        if (purchaseFacade.IsPurchased(gameData._bundles._pGoldStatueBundle1ProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pGoldStatueBundle1ProductId);
        }

        if (purchaseFacade.IsPurchased(gameData._bundles._pGoldStatueBundle2ProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pGoldStatueBundle2ProductId);
        }

        if (purchaseFacade.IsPurchased(gameData._bundles._pGoldStatueBundle3ProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pGoldStatueBundle3ProductId);
        }

        if (purchaseFacade.IsPurchased(gameData._bundles._pWelcomeBundle1InGame._pProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pWelcomeBundle1InGame._pProductId);
        }

        if (purchaseFacade.IsPurchased(gameData._bundles._pWelcomeBundle2InGame._pProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pWelcomeBundle2InGame._pProductId);
        }

        if (purchaseFacade.IsPurchased(gameData._bundles._pSuperBundleInGame._pProductId))
        {
            _purchasedBundleIds.Add(gameData._bundles._pSuperBundleInGame._pProductId);
        }

        if (gameData._bundles._pBundles.Count > 0)
        {
            for (int i = 0; i < gameData._bundles._pBundles.Count; i++)
            {
                if (purchaseFacade.IsPurchased(gameData._bundles._pBundles[i]._pProductId))
                {
                    if (!_purchasedBundleIds.Contains(gameData._bundles._pBundles[i]._pProductId))
                    {
                        _purchasedBundleIds.Add(gameData._bundles._pBundles[i]._pProductId);
                    }

                    if (_queuedLevelBundles.Contains(gameData._bundles._pBundles[i]))
                    {
                        // Removing at the same index in both lists keeps them aligned. No removal
                        // event is raised here.
                        int index = _queuedLevelBundles.FindIndex(x => x == gameData._bundles._pBundles[i]);
                        _queuedLevelBundles.RemoveAt(index);
                        _queuedLevelBundlesTimeStamps.RemoveAt(index);
                    }
                }
            }
        }

        _hasCheckedBundlesPurchased = true;
    }

    /// <summary>
    /// Offers the super bundle once interstitial ads are unlocked. _isSuperBundleActive is set even
    /// when ShowSuperBundle returned without showing, so the attempt is not repeated.
    /// </summary>
    void UpdateSuperBundle()
    {
        if (!_isSuperBundlePurchased)
        {
            if(GameData._pInstance != null && GameData._pInstance._pAdInterstitialsUnlocked && !_isSuperBundleActive)
            {
                ShowSuperBundle();
                if(_OnSuperBundleActive != null)
                {
                    _OnSuperBundleActive();
                }

                _isSuperBundleActive = true;
            }
        }
        else
        {
            _isSuperBundleActive = false;
        }
    }

    /// <summary>
    /// Reselects the bundle for the current stage on each call. SetWelcomeBundle ignores the bundle
    /// already set, so the clock restarts only when the stage changes. The popup also needs the
    /// premium shop permission, a purchasable IAP product, the in-room screen on top and an
    /// unbought bundle.
    /// </summary>
    void ShowWelcomeLevelBundle()
    {
        if(!_shouldShowWelcomeBundlePopUp)
        {
            return;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
        {
            return;
        }

        if(ControllerIAP._pInstance == null || !ControllerIAP._pInstance.CanPurchaseAnyProduct()){
            return;
        }

        if (ScreenInRoom._pInstance != null)
        {
            switch (_welcomeBundleState)
            {
                case eWelcomeBundleState.BUNDLE_1:
                    SetWelcomeBundle(GameData._pInstance._bundles._pWelcomeBundle1InGame);
                    break;

                case eWelcomeBundleState.BUNDLE_2:
                    SetWelcomeBundle(GameData._pInstance._bundles._pWelcomeBundle2InGame);
                    break;

                default:
                    break;
            }

            if (!_hasShownWelcomeLevelBundle && _currentWelcomeBundle != null)
            {
                // A bought bundle returns without setting _hasShownWelcomeLevelBundle, so this
                // check repeats every frame.
                if (_purchasedBundleIds.Contains(_currentWelcomeBundle._pProductId))
                {
                    return;
                }

              if (ScreenInRoom._pInstance != null && Facades<ScreenFacade>.Instance.IsScreenOnTop(ScreenInRoom._pInstance))
                {
                  if(HasPurchased(_currentWelcomeBundle._pProductId))
                  {
                      return;
                  }

                    if (Screen_BundleOffer._pInstance != null)
                    {
                        Screen_BundleOffer._pInstance._pBundleToShow = Screen_BundleOffer.eBundleTypeToShow.WELCOME_BUNDLE;
                        Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_BundleOffer._pInstance);
                    }

                    // Set even when Screen_BundleOffer has no instance, so nothing is retried for
                    // the rest of the session.
                    _hasShownWelcomeLevelBundle = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the level popup after a level change sets _showLevelBundle. Without stacking, it is
    /// held back while more than one bundle is queued. The flag clears only after a successful
    /// show, so it retries each frame until the offer screen is free and the in-room screen is on
    /// top.
    /// </summary>
    void ShowLevelBundle()
    {
        if(GameData._pInstance == null)
        {
            return;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
        {
            return;
        }

        if (!GameData._pInstance._pStackLevelBundles && _queuedLevelBundles.Count > 1)
        {
            return;
        }

        if (_showLevelBundle)
        {
            if(Screen_BundleOffer._pInstance != null)
            {
                if (ScreenInRoom._pInstance != null)
                {
                    if (!Screen_BundleOffer._pInstance._pIsShowing)
                    {
                        // _currentLevelBundle is set whenever _showLevelBundle is, since
                        // SetLevelBundle assigns both together.
                        if(HasPurchased(_currentLevelBundle._pProductId))
                        {
                            return;
                        }

                        if (Facades<ScreenFacade>.Instance.IsScreenOnTop(ScreenInRoom._pInstance))
                        {
                            Screen_BundleOffer._pInstance._pBundleToShow = Screen_BundleOffer.eBundleTypeToShow.LEVEL_BUNDLE;
                            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_BundleOffer._pInstance);
                            _showLevelBundle = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the super bundle from GameData. It returns without showing when the in-room screen is
    /// not on top.
    /// </summary>
    void ShowSuperBundle()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
        {
            return;
        }

        if (ScreenInRoom._pInstance != null)
        {
            if (Facades<ScreenFacade>.Instance.IsScreenOnTop(ScreenInRoom._pInstance))
            {
                if(HasPurchased(GameData._pInstance._bundles._pSuperBundleInGame._pProductId))
                {
                    return;
                }

                if (Screen_BundleOffer._pInstance != null)
                {
                    Screen_BundleOffer._pInstance._pBundleToShow = Screen_BundleOffer.eBundleTypeToShow.SUPER_BUNDLE;
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_BundleOffer._pInstance);
                }
            }
        }
    }

    /// <summary>
    /// Starts the welcome sequence once the highest monster index seen plus one reaches the
    /// configured level. For example, a threshold of 5 is met once index 4 has been seen. It only
    /// moves out of NONE, so it never resets a later stage.
    /// </summary>
    void CheckForWelcomeBundleStart()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
        {
            return;
        }

        if (ControllerLevel._pInstance != null && GameData._pInstance != null)
        {
            if(_welcomeBundleState == eWelcomeBundleState.NONE)
            {
                //Check if welcome bundle 1 has trigger conditions been fulfilled
                if (ControllerLevel._pHighestMonsterIndexSeen + 1 >= GameData._pInstance._pWelcomeBundleNommieLevel)
                {
                    _welcomeBundleState = eWelcomeBundleState.BUNDLE_1;
                }
            }
        }
    }

    /// <summary>
    /// Switching bundles restarts the welcome clock from now and saves the bundle name upper-cased,
    /// which HandleSessionStart matches on load. Assigning the current bundle again is ignored, so
    /// per-frame calls keep the running clock.
    /// </summary>
    void SetWelcomeBundle(Bundle welcomeBundle)
    {
        if (_currentWelcomeBundle == welcomeBundle)
        {
            return;
        }

        _currentWelcomeBundle = welcomeBundle;

        if (_currentWelcomeBundle != null)
        {
            AnalyticsManager.OnBundleAvailable(_currentWelcomeBundle);
        }

        _welcomeExpiryTime = new TimeSpan(_currentWelcomeBundle._pHours, 0, 0);
        _welcomeTimeStarted = InternetTime._pFallbackNow;
        _welcomeTimeSinceStart = InternetTime._pFallbackNow - _welcomeTimeStarted;

        PlayerPrefs.SetString(SAVE_PREFS_CURRENT_WELCOME_BUNDLE, _currentWelcomeBundle._pName.ToUpper());

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Gives the formatted time left for a level bundle: its own hours minus the time since the
    /// timestamp at its queue index. An empty string means no usable timestamp exists.
    /// </summary>
    public static string GetLevelBundleExpiryTime(Bundle bundle)
    {
        if(_pInstance == null)
        {
            return ZERO_TIME_STRING;
        }
        // If the bundle is not queued, index stays 0 and the head bundle's timestamp is used. With
        // an empty queue there is no timestamp, so the timer is empty.
        int index = 0;
        for (int i = 0; i < _pInstance._queuedLevelBundles.Count; i++)
        {
            if (_pInstance._queuedLevelBundles[i] == bundle)
            {
                index = i;
                break;
            }
        }

        DateTime timeLevelBundleStarted;
        if (index >= _pInstance._queuedLevelBundlesTimeStamps.Count || _pInstance._queuedLevelBundlesTimeStamps[index] == null || !DateTime.TryParse(_pInstance._queuedLevelBundlesTimeStamps[index], out timeLevelBundleStarted))
        {
            return string.Empty;
        }

        TimeSpan bundleExpiresIn = new TimeSpan(bundle._pHours, 0, 0);
        TimeSpan difference = InternetTime._pFallbackNow - timeLevelBundleStarted;

        return GlobalDefines.TimeSpanToFormattedString(bundleExpiresIn.Subtract(difference), GlobalDefines._bundleTimeColour);
    }

    void OnLevelChanged()
    {
        SetLevelBundle();
    }

    /// <summary>
    /// Queues the bundle whose forest level equals the current level. A first-purchase-only bundle
    /// is skipped once any purchase has been made on this device. A bundle already queued keeps its
    /// original timestamp, so revisiting the level does not extend it. The new flag and the popup
    /// are raised again.
    /// </summary>
    void SetLevelBundle()
    {

        GameData gameData = GameData._pInstance;
        if (gameData == null)
        {
            return;
        }

        int forestLevel = ControllerLevel._pLevelCurrent;

        Bundle bundle = gameData._bundles?._pBundles?.Find(x => x._pForestLevel == forestLevel);
        if (bundle != null)
        {
            if (bundle._pOnlyValidIfFirstPurchase)
            {
                if (ControllerIAP._pInstance != null)
                {
                    if (ControllerIAP._pInstance._pHasMadeAnyPurchaseOnThisDevice)
                    {
                        return;
                    }
                }
            }
            _pNewLevelBundle = true;

            _currentLevelBundle = bundle;

            if (!_queuedLevelBundles.Contains(bundle))
            {
                _queuedLevelBundles.Add(bundle);
                _queuedLevelBundlesTimeStamps.Add(InternetTime._pFallbackNow.ToString());

                if (_OnLevelBundleAdded != null)
                {
                    _OnLevelBundleAdded(bundle);
                }

                if (_currentLevelBundle != null)
                {
                    AnalyticsManager.OnBundleAvailable(_currentLevelBundle);
                }
            }

            _showLevelBundle = true;
        }
    }

    /// <summary>
    /// Only sets the flag that PrepareForSessionEnd persists. The removal event carries null rather
    /// than a bundle.
    /// </summary>
    void RemoveGoldStatueBundle()
    {
        _isGoldStatueBundlePurchased = true;

        if (_OnLevelBundleRemoved != null)
        {
            _OnLevelBundleRemoved(null);
        }
    }

    /// <summary>
    /// Scans from the end and removes one matching entry from both lists. Without stacking, the new
    /// head's clock restarts from now, so it gets its full hours.
    /// </summary>
    void RemoveCurrentLevelBundle(Bundle bundle)
    {
        for (int i = _queuedLevelBundles.Count - 1; i >= 0; --i)
        {
            if (_queuedLevelBundles[i] == bundle)
            {
                _queuedLevelBundles.RemoveAt(i);
                _queuedLevelBundlesTimeStamps.RemoveAt(i);
                if (_OnLevelBundleRemoved != null)
                {
                    _OnLevelBundleRemoved(bundle);
                }
                break;
            }
        }

        if (!GameData._pInstance._pStackLevelBundles)
        {
            if (_queuedLevelBundles.Count > 0)
            {
                _queuedLevelBundlesTimeStamps[0] = InternetTime._pFallbackNow.ToString();
            }
        }
    }

    /// <summary>
    /// Ends the welcome sequence whichever stage was bought, and clears the saved bundle name.
    /// </summary>
    void RemoveWelcomeBundle()
    {
        _welcomeBundleState = eWelcomeBundleState.FINISHED;

        WelcomeBundleExpired();

        if (_OnLevelBundleRemoved != null)
        {
            _OnLevelBundleRemoved(_pCurrentWelcomeBundle);
        }
    }

    /// <summary>
    /// Marks the super bundle bought so UpdateSuperBundle stops offering it. Nothing changes unless
    /// GameData, its bundles and the super bundle all exist.
    /// </summary>
    void RemoveSuperBundle()
    {
        if (GameData._pInstance == null)
        {
            return;
        }
        if (GameData._pInstance._bundles == null)
        {
            return;
        }

        if (GameData._pInstance._bundles._pSuperBundleInGame == null)
        {
            return;
        }

        _isSuperBundlePurchased = true;
        _isSuperBundleActive = false;

        if (_OnLevelBundleRemoved != null)
        {
            _OnLevelBundleRemoved(GameData._pInstance._bundles._pSuperBundleInGame);
        }
    }

    /// <summary>
    /// Clears the current bundle and its saved name so the next session does not restore it. The
    /// stage and timer fields are left to the state machine.
    /// </summary>
    void WelcomeBundleExpired()
    {
        _currentWelcomeBundle = null;
        PlayerPrefs.DeleteKey(SAVE_PREFS_CURRENT_WELCOME_BUNDLE);
        PlayerPrefs.Save();

        if (_OnWelcomeBundleExpired != null)
        {
            _OnWelcomeBundleExpired();
        }
    }

    /// <summary>
    /// Advances the welcome sequence when the current stage's time is up. Leaving BUNDLE_1 starts
    /// the wait for bundle 2, timed from now with the configured hour delay. NONE and FINISHED are
    /// left as they are.
    /// </summary>
    public void SwitchWelcomeBundleState()
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        switch (_welcomeBundleState)
        {
            case eWelcomeBundleState.NONE:
            {

            }
            break;
            case eWelcomeBundleState.BUNDLE_1:
            {
                _welcomeExpiryTime = new TimeSpan(GameData._pInstance._pWelcomeBundle2HourDelay, 0, 0);
                _welcomeTimeStarted = InternetTime._pFallbackNow;
                _welcomeTimeSinceStart = InternetTime._pFallbackNow - _welcomeTimeStarted;
                _welcomeBundleState = eWelcomeBundleState.WAITING_FOR_BUNDLE_2;

                WelcomeBundleExpired();
            }
            break;
            case eWelcomeBundleState.WAITING_FOR_BUNDLE_2:
            {
                _welcomeBundleState = eWelcomeBundleState.BUNDLE_2;
            }
            break;
            case eWelcomeBundleState.BUNDLE_2:
            {
                _welcomeBundleState = eWelcomeBundleState.FINISHED;

                WelcomeBundleExpired();
            }
            break;
            case eWelcomeBundleState.FINISHED:
            {

            }
            break;
            default:
            break;
        }
    }

    /// <summary>
    /// Each category check is independent, so an id found in several lists triggers each matching
    /// removal. Only the first level bundle with that id is removed. The id is recorded once, so
    /// HasPurchased returns true for it from then on.
    /// </summary>
    public void RemoveBundle(string productId)
    {
        Bundles _bundles = GameData._pInstance._bundles;

        if (productId == _bundles._pGoldStatueBundle1ProductId || productId == _bundles._pGoldStatueBundle2ProductId || productId == _bundles._pGoldStatueBundle3ProductId)
        {
            RemoveGoldStatueBundle();
        }

        if (productId == _bundles._pSuperBundleInGame._pProductId)
        {
            RemoveSuperBundle();
        }

        if (productId == _bundles._pWelcomeBundle1InGame._pProductId || productId == _bundles._pWelcomeBundle2InGame._pProductId)
        {
            RemoveWelcomeBundle();
        }

        for (int i = 0; i < _bundles._pBundles.Count; i++)
        {
            if (productId == _bundles._pBundles[i]._pProductId)
            {
                RemoveCurrentLevelBundle(_bundles._pBundles[i]);
                break;
            }
        }

        if(_purchasedBundleIds != null)
        {
            if(!_purchasedBundleIds.Contains(productId))
            {
                _purchasedBundleIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// Undoes the Awake subscriptions and clears the singleton.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        ControllerEnviroMill._OnSceneChangeComplete -= OnLevelChanged;

        PurchaseFacade._pOnInitialised -= CheckBundlesPurchased;

        if (_instance != null)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Rebuilds state from PlayerPrefs at start and on resume after a pause that was not for an ad.
    /// Level bundles are stored as name|timestamp pairs joined by ~, for example "A|t1~B|t2". Names
    /// are compared upper-cased against GameData, and unknown or duplicate names are dropped.
    /// Returning early leaves _hasDoneSessionStart false.
    /// </summary>
    void HandleSessionStart()
    {
        GameData _gameData = GameData._pInstance;
        if(_gameData == null)
        {
            return;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
        {
            return;
        }

        if (PlayerPrefs.HasKey(SAVE_PREFS_LEVEL_BUNDLES))
        {
            // The lists are replaced rather than appended to, so a resumed session does not
            // duplicate bundles still in memory.
            _queuedLevelBundles = new List<Bundle>();
            _queuedLevelBundlesTimeStamps = new List<string>();

            string loadedBundles = PlayerPrefs.GetString(SAVE_PREFS_LEVEL_BUNDLES);

            string[] bundles = loadedBundles.Split('~');
            foreach (string bundlePairedWithDateTime in bundles)
            {
                string[] bundleAndTimeStamp = bundlePairedWithDateTime.Split('|');
                string bundleName = bundleAndTimeStamp[0];
                string bundleExpiryTimeStamp = bundleAndTimeStamp[1];

                if (_gameData._bundles != null && _gameData._bundles._pBundles.Count > 0)
                {
                    for (int i = 0; i < _gameData._bundles._pBundles.Count; i++)
                    {
                        if (_gameData._bundles._pBundles[i] != null && _gameData._bundles._pBundles[i]._pName.ToUpper() == bundleName.ToUpper() && !_queuedLevelBundles.Contains(_gameData._bundles._pBundles[i]))
                        {
                            _queuedLevelBundles.Add(_gameData._bundles._pBundles[i]);
                            _queuedLevelBundlesTimeStamps.Add(bundleExpiryTimeStamp);
                            break;
                        }
                    }
                }
            }
        }

        // The saved stage is read first and then overridden by the saved bundle name: a restored
        // bundle 1 forces BUNDLE_1 and bundle 2 forces BUNDLE_2.
        _welcomeBundleState = (eWelcomeBundleState)PlayerPrefs.GetInt(SAVE_PREFS_WELCOME_BUNDLE_STATE, 0);

        if (PlayerPrefs.HasKey(SAVE_PREFS_CURRENT_WELCOME_BUNDLE))
        {
            string previousWelcomeBundle = PlayerPrefs.GetString(SAVE_PREFS_CURRENT_WELCOME_BUNDLE);
            if (_gameData._bundles != null)
            {
                if (previousWelcomeBundle.ToUpper() == _gameData._bundles._pWelcomeBundle1InGame._pName.ToUpper())
                {
                    _currentWelcomeBundle = _gameData._bundles._pWelcomeBundle1InGame;
                    _welcomeBundleState = eWelcomeBundleState.BUNDLE_1;
                }
                if (previousWelcomeBundle.ToUpper() == _gameData._bundles._pWelcomeBundle2InGame._pName.ToUpper())
                {
                    _currentWelcomeBundle = _gameData._bundles._pWelcomeBundle2InGame;
                    _welcomeBundleState = eWelcomeBundleState.BUNDLE_2;
                }
            }
        }

        if (_currentWelcomeBundle != null)
        {
            // A missing or unreadable start time restarts the stage from now. Elapsed time and
            // stage length are then filled in by the next FixedUpdate.
            if (PlayerPrefs.HasKey(SAVE_PREFS_WELCOME_BUNDLE_TIME_STARTED) && DateTime.TryParse(PlayerPrefs.GetString(SAVE_PREFS_WELCOME_BUNDLE_TIME_STARTED), out _welcomeTimeStarted))
            {
                _welcomeTimeSinceStart = InternetTime._pFallbackNow - _welcomeTimeStarted;

                _welcomeExpiryTime = new TimeSpan(_currentWelcomeBundle._pHours, 0, 0);
            }
            else
            {
                _welcomeTimeStarted = InternetTime._pFallbackNow;
            }
        }
        else if (_welcomeBundleState == eWelcomeBundleState.WAITING_FOR_BUNDLE_2)
        {
            string timeStartedWelcomeToken = PlayerPrefs.GetString(SAVE_PREFS_WELCOME_BUNDLE_TIME_STARTED);
            if (!DateTime.TryParse(timeStartedWelcomeToken, out _welcomeTimeStarted))
            {
                _welcomeTimeStarted = InternetTime._pFallbackNow;
            }
            _welcomeTimeSinceStart = InternetTime._pFallbackNow - _welcomeTimeStarted;

            _welcomeExpiryTime = new TimeSpan(GameData._pInstance._pWelcomeBundle2HourDelay, 0, 0);
        }

        _isSuperBundlePurchased = (PlayerPrefs.GetInt(SAVE_PREFS_SUPER_BUNDLE_PURCHASED, 0) == 1 ? true : false);

        _isGoldStatueBundlePurchased = (PlayerPrefs.GetInt(SAVE_PREFS_GOLD_STATUE_BUNDLE_PURCHASED, 0) == 1 ? true : false);

        // The welcome popup is allowed after being away for at least the configured delay in
        // seconds, or when no last-session time is stored. For example, a 3600-second delay after
        // two hours away gives 3600 - 7200 = -3600, which allows it. An unreadable stored time
        // leaves the flag unchanged.
        if (PlayerPrefs.HasKey(SAVE_PREFS_OFFLINE_DELAY_TIME))
        {
            string timeOfLastSessionStr = PlayerPrefs.GetString(SAVE_PREFS_OFFLINE_DELAY_TIME);
            DateTime timeOfLastSession;
            if (!string.IsNullOrEmpty(timeOfLastSessionStr) && DateTime.TryParse(timeOfLastSessionStr, out timeOfLastSession))
            {
                TimeSpan timeOfflineForNative = InternetTime._pFallbackNow - timeOfLastSession;
                TimeSpan offlineShowWelcomeBundleDelay = new TimeSpan(0, 0, GameData._pInstance._pWelcomeBundleOfflineDelay);

                _shouldShowWelcomeBundlePopUp = (offlineShowWelcomeBundleDelay.Subtract(timeOfflineForNative).TotalSeconds <= 0);
            }
        }
        else
        {
            _shouldShowWelcomeBundlePopUp = true;
        }

        _hasShownWelcomeLevelBundle = false;
        _hasDoneSessionStart = true;
    }

    /// <summary>
    /// Saves the queue, welcome timing, stage and purchase flags, plus the current time used for
    /// the offline check in the next session.
    /// </summary>
    void PrepareForSessionEnd()
    {
        string bundleAsTokens = string.Empty;
        if (_queuedLevelBundles.Count > 0 && _queuedLevelBundlesTimeStamps.Count > 0)
        {
            if (_queuedLevelBundles.Count != _queuedLevelBundlesTimeStamps.Count)
            {
                Debug.LogError("Level Bundle data and Time Stamp data do not match!");
            }
            for (int i = 0; i < _queuedLevelBundles.Count; i++)
            {
                if (_queuedLevelBundles[i] != null && _queuedLevelBundles[i]._pName != string.Empty)
                {
                    bundleAsTokens += _queuedLevelBundles[i]._pName + "|";
                    bundleAsTokens += _queuedLevelBundlesTimeStamps[i] + "~";
                }
            }

            // Drops the trailing ~ left by the last pair.
            bundleAsTokens = bundleAsTokens.Remove(bundleAsTokens.Length - 1);
            PlayerPrefs.SetString(SAVE_PREFS_LEVEL_BUNDLES, bundleAsTokens);
        }
        else
        {
            if (PlayerPrefs.HasKey(SAVE_PREFS_LEVEL_BUNDLES))
            {
                PlayerPrefs.DeleteKey(SAVE_PREFS_LEVEL_BUNDLES);
            }
        }
        // The start time is saved only while a stage is running; otherwise the earlier saved value
        // stays.
        if (_currentWelcomeBundle != null || _welcomeBundleState == eWelcomeBundleState.WAITING_FOR_BUNDLE_2)
        {
            string timeStartedWelcomeToken = _welcomeTimeStarted.ToString();
            PlayerPrefs.SetString(SAVE_PREFS_WELCOME_BUNDLE_TIME_STARTED, timeStartedWelcomeToken);
        }

        PlayerPrefs.SetString(SAVE_PREFS_OFFLINE_DELAY_TIME, InternetTime._pFallbackNow.ToString());

        PlayerPrefs.SetInt(SAVE_PREFS_WELCOME_BUNDLE_STATE, (int)_welcomeBundleState);

        PlayerPrefs.SetInt(SAVE_PREFS_SUPER_BUNDLE_PURCHASED, (_isSuperBundlePurchased ? 1 : 0));

        PlayerPrefs.SetInt(SAVE_PREFS_GOLD_STATUE_BUNDLE_PURCHASED, (_isGoldStatueBundlePurchased ? 1 : 0));

        PlayerPrefs.Save();

        // For an ad pause the session stays active, so timers carry on and OnApplicationPause
        // skips the reload on resume.
        if (!_isPausingForAd)
        {

            _hasDoneSessionStart = false;
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Recorded before saving so the matching resume knows whether to reload.
            _isPausingForAd = (AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd);

            PrepareForSessionEnd();
        }
        else
        {
            if(!_isPausingForAd)
            {
                HandleSessionStart();
            }
        }
    }

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }
}
