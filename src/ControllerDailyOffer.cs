/*
 * Rotates a daily offer through the list in GameData._dailyOffers, one offer per day, and keeps
 * the choice across sessions in PlayerPrefs. On Start, and on each resume that was not caused by a
 * full-screen ad, HandleSessionStart restores the saved offer by name and reloads the rotation
 * index and the last session end time. When that end time falls on an earlier day, it draws the
 * next offer. FixedUpdate counts down on InternetTime's fallback clock, and when the count reaches
 * zero it draws a fresh offer and raises _OnMidnight once. Pausing or quitting writes the end
 * time, index and current offer back.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix.Localisation;

public class ControllerDailyOffer : MonoBehaviour
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[ControllerDailyOffer] ";

    /// <summary>
    /// Keys for the current offer's upper-cased name, the last session end time as text, and the
    /// index of the next offer to draw.
    /// </summary>
    private const string SAVE_PREFS_CURRENT_OFFER = "CDO_DOCO";
    private const string SAVE_PREFS_TIME_LAST_SESSION = "CDO_TLS";
    private const string SAVE_PREFS_OFFER_INDEX = "CDO_OI";

    private const string ZERO_TIME_STRING = "00:00:00";

    /// <summary>
    /// Holds 1 while the drawn offer is flagged as new and 0 once the flag is cleared through
    /// _pNewDailyOffer.
    /// </summary>
    private const string PREFS_KEY_DAILYOFFER_NEW = "PKDON";

    // Variables: Private
    private static ControllerDailyOffer _instance;

    /// <summary>
    /// The offer on show. It is null until one is restored or drawn, and null again after
    /// RemoveCurrentOffer.
    /// </summary>
    private DailyOffer _currentDailyOffer;
    /// <summary>
    /// Recomputed in whole seconds on every FixedUpdate from the fallback clock.
    /// </summary>
    private TimeSpan _expiryTime;
    private DateTime _timeStarted;
    private TimeSpan _timeSinceStart;
    private bool _isPausingForAd;
    /// <summary>
    /// Latch so the zero point is handled once: it is set when the countdown reaches zero and
    /// cleared as soon as the countdown is positive again.
    /// </summary>
    private bool _triggerMidnight;
    private DateTime _currentSessionBeginDateTime;
    private bool _isFirstSessionToday;
    /// <summary>
    /// Last session end as text, read from PlayerPrefs at session start and rewritten at session
    /// end.
    /// </summary>
    private string _lastSessionEndDateTime;
    /// <summary>
    /// Position of the next offer to draw, kept inside the list by taking it modulo the list
    /// length.
    /// </summary>
    private int _currentOfferIndex;
    private bool _newDailyOffer;

    // Variables: Public
    public static Action _OnMidnight;

    // Properties
    public static ControllerDailyOffer _pInstance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Remaining time as a formatted, coloured string; with no instance it falls back to the fixed
    /// zero string.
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

    public DailyOffer _pCurrentDailyOffer
    {
        get
        {
            return _currentDailyOffer;
        }
    }

    /// <summary>
    /// Reports no offer while GameData exists and either _omNomActive or _pCustomisationActive is
    /// off, whatever _currentDailyOffer holds; without GameData only the null check decides.
    /// </summary>
    public bool _pHasDailyOffer
    {
        get
        {
            if (GameData._pInstance != null)
            {
				if (!GameData._pInstance._omNomActive || !GameData._pInstance._pCustomisationActive)
				{
                    return false;
				}
            }

            // Validate
            return _currentDailyOffer != null;
        }
    }

    /// <summary>
    /// Read with the same gating as _pHasDailyOffer. The setter writes the flag to PlayerPrefs but
    /// does not call Save; GetNewDailyOffer saves right after setting it.
    /// </summary>
    public bool _pNewDailyOffer
    {
        get
        {
            if (GameData._pInstance != null)
            {
                if (!GameData._pInstance._omNomActive || !GameData._pInstance._pCustomisationActive)
                {
                    return false;
                }
            }

            return _newDailyOffer;
        }

        set
        {
            _newDailyOffer = value;
            PlayerPrefs.SetInt(PREFS_KEY_DAILYOFFER_NEW, _newDailyOffer == false ? 0 : 1);
        }
    }


    // Functions
    private void Awake()
    {
        // Only the first instance registers itself; a later one is not reachable through
        // _pInstance.
        if (_instance == null)
        {
            _instance = this;
        }

        // If daily offer has been checked out already - don't enter it in
        if (PlayerPrefs.HasKey(PREFS_KEY_DAILYOFFER_NEW) == true)
        {
            int daillyOfferNewInt = PlayerPrefs.GetInt(PREFS_KEY_DAILYOFFER_NEW, 0);
            
            _newDailyOffer =  (daillyOfferNewInt == 0 ? false : true);
            
        }
        else
        {
            // A missing key means no offer has been flagged yet, so the flag starts false.
            _newDailyOffer = false;
        }
    }

    private void Start()
    {
        HandleSessionStart();
    }

    /// <summary>
    /// Draws the offer at _currentOfferIndex, advances the index with wrap-around and marks the
    /// result as new. With 3 offers and an index of 2 it shows offers[2] and sets the index to 0. A
    /// saved index of 5 is first reduced to 2, so an index stored before the list shrank stays
    /// valid. Missing data or an empty list leaves the current offer unchanged.
    /// </summary>
    private void GetNewDailyOffer()
    {
        // Requirement Checks

        if (GameData._pInstance == null)
		{
            return;
        }

        if (GameData._pInstance._dailyOffers == null)
        {
            return;
        }

        if (GameData._pInstance._dailyOffers._pOffers == null)
        {
            return;
        }

        if (GameData._pInstance._dailyOffers._pOffers.Length == 0)
        {
            return;
        }

        // Get Specifc Offer
        _currentOfferIndex %= GameData._pInstance._dailyOffers._pOffers.Length;
        _currentDailyOffer = GameData._pInstance._dailyOffers._pOffers[_currentOfferIndex];

        // Increment Index
        _currentOfferIndex += 1;
        _currentOfferIndex %= GameData._pInstance._dailyOffers._pOffers.Length;

        // The index is not saved here (PrepareForSessionEnd writes it), but the offer name is
        // saved at once so the choice is stored before the session ends.
        _pNewDailyOffer = true;

        // Save
        PlayerPrefs.SetString(SAVE_PREFS_CURRENT_OFFER, _currentDailyOffer._pName.ToUpper());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The countdown is _pFallbackToday plus one day, minus _pFallbackNow, truncated to whole
    /// seconds; if that target is 30.7 s ahead, totalSeconds is 30. At zero or less a fresh offer
    /// is drawn and _OnMidnight fires, once until the count turns positive again.
    /// </summary>
    private void FixedUpdate()
    {
        var tomorrow = PrinoLix.InternetTime._pFallbackToday.AddDays(1);
        var timeDiff = tomorrow - PrinoLix.InternetTime._pFallbackNow;
        var totalSeconds = (int)timeDiff.TotalSeconds;
        _expiryTime = TimeSpan.FromSeconds(totalSeconds);

        if (totalSeconds <= 0 && !_triggerMidnight)
        {
            //fresh offer
            GetNewDailyOffer();

            _triggerMidnight = true;

            if (_OnMidnight != null)
            {
                _OnMidnight();
            }
        }

        //reset
        if (totalSeconds > 0)
        {
            _triggerMidnight = false;
        }
    }

    /// <summary>
    /// Drops the offer and its saved name so a later session start cannot restore it.
    /// PrepareForSessionEnd writes a name only when an offer is set, so the key stays absent.
    /// </summary>
    public void RemoveCurrentOffer()
    {
        _currentDailyOffer = null;

        // Clear
        PlayerPrefs.DeleteKey(SAVE_PREFS_CURRENT_OFFER);
        PlayerPrefs.Save();
    }

    private void OnDestroy()
    {
        if (_instance != null)
        {
            _instance = null;
        }
    }

    // Local Funcs
    private void HandleSessionStart()
    {
        // Requirement Check
        var gameData = GameData._pInstance;
        // Without GameData nothing is restored or drawn, and the fields keep their previous
        // values.
        if (gameData == null)
        {
            return;
        }

        //check if active offer made and restore it
        if (PlayerPrefs.HasKey(SAVE_PREFS_CURRENT_OFFER))
        {
            // Both sides are upper-cased, so the name match ignores case. The first offer with
            // that name wins, and no match leaves _currentDailyOffer as it was.
            string productIdentifier = PlayerPrefs.GetString(SAVE_PREFS_CURRENT_OFFER);

            // Sanity Check
            if (gameData._dailyOffers != null && gameData._dailyOffers._pOffers.Length > 0)
            {
                for (int i = 0; i < gameData._dailyOffers._pOffers.Length; i++)
                {
                    if (gameData._dailyOffers._pOffers[i]._pName.ToUpper() == productIdentifier.ToUpper())
                    {
                        _currentDailyOffer = gameData._dailyOffers._pOffers[i];
                        break;
                    }
                }
            }
        }

        //check for index save
        _currentOfferIndex = PlayerPrefs.GetInt(SAVE_PREFS_OFFER_INDEX, 0);

        //check for time started save
        _lastSessionEndDateTime = PlayerPrefs.GetString(SAVE_PREFS_TIME_LAST_SESSION, string.Empty);

        //Set current session
        _currentSessionBeginDateTime = PrinoLix.InternetTime._pFallbackNow;

        // The begin time must be set before this check, which compares its date with the saved end
        // time. A first session of the day replaces any restored offer with the next one in
        // rotation.
        _isFirstSessionToday = IsFirstSessionToday();

        Debug.Log(DEBUG_LOG_PREFIX + "Is First Session Today: " + _isFirstSessionToday);

        if (_isFirstSessionToday == true)
        {
            GetNewDailyOffer();
        }
    }

    /// <summary>
    /// Other controllers can call this, but it reads fields filled by HandleSessionStart; before
    /// that runs, the saved time is empty and the answer is true. An end at 23:50 one day and a
    /// begin at 00:10 the next gives true, while two times on the same date give false.
    /// </summary>
    public bool IsFirstSessionToday()
    {
        DateTime lastSessionEndTime;
        // Reads the string written by DateTime.ToString in PrepareForSessionEnd. Both use the
        // current culture; a string that does not parse counts as no saved time.
        if (string.IsNullOrEmpty(_lastSessionEndDateTime) == true || DateTime.TryParse(_lastSessionEndDateTime, out lastSessionEndTime) == false)
        {
            return true;
        }

        return lastSessionEndTime.Date < _currentSessionBeginDateTime.Date;
    }

    /// <summary>
    /// Stores the fallback clock's current time as the session end, together with the rotation
    /// index and the current offer name, then flushes PlayerPrefs. It runs on every pause and on
    /// quit.
    /// </summary>
    private void PrepareForSessionEnd()
    {
        //Save viable data
        //// Set current session end
        _lastSessionEndDateTime = PrinoLix.InternetTime._pFallbackNow.ToString();
        PlayerPrefs.SetString(SAVE_PREFS_TIME_LAST_SESSION, _lastSessionEndDateTime);
        PlayerPrefs.SetInt(SAVE_PREFS_OFFER_INDEX, _currentOfferIndex);

        //save any current offer
        if (_currentDailyOffer != null)
        {
            PlayerPrefs.SetString(SAVE_PREFS_CURRENT_OFFER, _currentDailyOffer._pName.ToUpper());
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// A pause for a full-screen ad does not count as a session. The flag is taken when pausing,
    /// and the matching resume skips HandleSessionStart, so the day check and offer draw are not
    /// rerun. Data is saved on every pause either way.
    /// </summary>
    private void OnApplicationPause(bool pause)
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

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }
}
