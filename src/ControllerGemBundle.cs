/*
 * Tracks a free gem bundle that, once claimed, stays locked for a number of hours taken from
 * GameData and then unlocks itself. ActivateTimer records the claim. FixedUpdate compares elapsed
 * time on InternetTime's fallback clock with the hour limit and calls ResetClaimStatus when it
 * runs out. The claim flag and start time live in PlayerPrefs: ActivateTimer and
 * PrepareForSessionEnd write them, and HandleSessionStart reads them back on Awake and on resumes
 * not caused by a full-screen ad.
 */
using System;

using UnityEngine;

public class ControllerGemBundle : MirevexMonoSingleton<ControllerGemBundle> 
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[ControllerGemBundle] ";

    private const string ZERO_TIME_STRING = "00:00:00";
    private const string SAVE_KEY_CLAIMED_GEM_BUNDLE = "CGBSKSGB";
    private const string SAVE_KEY_TIME_STARTED = "CGBSKTS";

    /// <summary>
    /// Seconds of accumulated frame time after a session start before FixedUpdate begins checking
    /// the claim.
    /// </summary>
    private const float MINIMIZE_COOLDOWN = 0.25f;

    // Variables: Private
    private bool _isPausingForAd;
    private bool _hasClaimedGems;
    private TimeSpan _expiryTime;
    private DateTime _timeStarted;
    private TimeSpan _timeSinceStart;
    private int _hours;
    private int _gems;
    /// <summary>
    /// Gate for FixedUpdate: set by HandleSessionStart and cleared at session end, unless the pause
    /// was for an ad.
    /// </summary>
    private bool _hasDoneSessionStart;
    private float _minimizeCoolDownTimer;

    /// <summary>
    /// Time left before the bundle unlocks, formatted and coloured; the zero string when no
    /// instance exists.
    /// </summary>
    public static string _pTimeTillExpire
    {
        get
        {
            if (_pInstance == null)
            {
                return ZERO_TIME_STRING;
            }

            return GameDefines.GlobalDefines.TimeSpanToFormattedString(_pInstance._expiryTime.Subtract(_pInstance._timeSinceStart), GameDefines.GlobalDefines._bundleTimeColour);
        }
    }

    public int _pGems
    {
        get
        {
            return _gems;
        }
    }

    public bool _pHasClaimedGems
    {
        get
        {
            return _hasClaimedGems;
        }
    }

    public TimeSpan _pExpiryTime
    {
        get
        {
            return _expiryTime;
        }
    }

    public TimeSpan _pTimeSinceStart
    {
        get
        {
            return _timeSinceStart;
        }
    }

    // Functions
    protected override void Awake()
    {
        base.Awake();

        HandleSessionStart();
    }

    /// <summary>
    /// With _hours at 4 and a claim at 10:00, the remaining time is zero at 14:00 and the claim is
    /// reset. Once the accumulated time passes the cooldown, every later call checks, since only
    /// HandleSessionStart zeroes the timer.
    /// </summary>
    private void FixedUpdate()
    {
        if (_hasDoneSessionStart == false)
        {
            return;
        }

        // Performance
        _minimizeCoolDownTimer += Time.deltaTime;
        if (_minimizeCoolDownTimer < MINIMIZE_COOLDOWN)
        {
            return;
        }

        // Check if can be set to available again
        if (_hasClaimedGems)
        {
            _timeSinceStart = PrinoLix.InternetTime._pFallbackNow - _timeStarted;

            _expiryTime = new TimeSpan(_hours, 0, 0);

            if (_expiryTime.Subtract(_timeSinceStart).TotalSeconds <= 0)
            {
                ResetClaimStatus();
            }
        }
    }

    /// <summary>
    /// Marks the bundle as claimed and starts the lock from now. Only the claim flag is saved here;
    /// the start time reaches PlayerPrefs in PrepareForSessionEnd.
    /// </summary>
    public void ActivateTimer()
    {
        _hasClaimedGems = true;

        _expiryTime = new TimeSpan(_hours, 0, 0);

        _timeStarted = PrinoLix.InternetTime._pFallbackNow;
        _timeSinceStart = PrinoLix.InternetTime._pFallbackNow - _timeStarted;

        PlayerPrefs.SetInt(SAVE_KEY_CLAIMED_GEM_BUNDLE, 1);

        // Save
        PlayerPrefs.Save();

        // Local Debug
        Debug.Log(DEBUG_LOG_PREFIX + "ActivateTimer");
    }

    private void ResetClaimStatus()
    {
        _hasClaimedGems = false;

        // Save
        PlayerPrefs.SetInt(SAVE_KEY_CLAIMED_GEM_BUNDLE, 0);
        PlayerPrefs.Save();

        // Local Debug
        Debug.Log(DEBUG_LOG_PREFIX + "ResetClaimStatus");
    }

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }

    // Local
    private void HandleSessionStart()
    {
        // Requirement Checks

        if (GameData._pInstance != null)
        {
            // Without GameData the hours and gem amount keep their earlier values, which are zero
            // on first start. A zero-hour limit unlocks a claim at the next check.
            _hours = GameData._pInstance._pFreeGemBundleHours;
            _gems = GameData._pInstance._pFreeGemBundleGemAmount;
        }

        //check for time started save
        string timeStarted = PlayerPrefs.GetString(SAVE_KEY_TIME_STARTED);
        if (string.IsNullOrEmpty(timeStarted) == false)
        {
            // Parses the string written by DateTime.ToString in PrepareForSessionEnd. Both use the
            // current culture. A value that no longer parses leaves DateTime.MinValue, which unlocks
            // a claimed bundle.
            DateTime.TryParse(timeStarted, out _timeStarted);
            _timeSinceStart = PrinoLix.InternetTime._pFallbackNow - _timeStarted;

            _expiryTime = new TimeSpan(_hours, 0, 0);
        }

        // Loaded along with the start time, so FixedUpdate can decide on its first check whether a
        // stored claim has run out.
        _hasClaimedGems = PlayerPrefs.GetInt(SAVE_KEY_CLAIMED_GEM_BUNDLE, 0) == 1;
        _minimizeCoolDownTimer = 0.0f;
        _hasDoneSessionStart = true;

        // Local Debug
        Debug.Log(DEBUG_LOG_PREFIX + "HandleSessionStart: Time since start " + _timeSinceStart);
    }

    /// <summary>
    /// Called on pause and quit. It writes _timeStarted even when no claim is running, in which
    /// case the stored text is the default DateTime or the last loaded time.
    /// </summary>
    private void PrepareForSessionEnd()
    {
        // If engine is just pausing application for read a video, keep state
        if (_isPausingForAd == false)
        {
            _hasDoneSessionStart = false;
        }

        // Save
        string timeStarted = _timeStarted.ToString();
        PlayerPrefs.SetString(SAVE_KEY_TIME_STARTED, timeStarted);
        PlayerPrefs.Save();

        // Local Debug
        Debug.Log(DEBUG_LOG_PREFIX + "PrepareForSessionEnd: Time started " + _timeStarted);
    }

    /// <summary>
    /// Same rule as the daily offer: a pause for a full-screen ad keeps state, and its resume skips
    /// HandleSessionStart.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            if (_isPausingForAd == false)
            {
                HandleSessionStart();
            }
        }
        else
        {
            _isPausingForAd = PrinoLix.Ads.AdFacade._pInstance != null && PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd;

            PrepareForSessionEnd();
        }
    }
}
