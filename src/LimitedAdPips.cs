/*
 * Limits how many ads of one kind can be watched within a rolling period, and shows one pip per
 * allowed watch, lit for each recorded watch. Awake picks the count and period in hours from
 * GameData by the serialized save key, builds the pips and loads the saved watch times. Watch
 * times are kept oldest first and saved to PlayerPrefs under the save key as invariant-culture
 * dates joined by "|". They are saved after each watch, on a pause not caused by a full-screen ad
 * and on quit, and reloaded on startup and on each other resume. UpdateTimeSpans expires old
 * entries and must be called from outside.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using PrinoLix;

public class LimitedAdPips : MonoBehaviour
{
    /// <summary>
    /// The same fixed format and invariant culture are used to save and to load, so stored dates
    /// read back whatever the device locale.
    /// </summary>
    private const string FORMAT_SAVE_LOAD = "MM/dd/yyyy HH:mm:ss";

    [SerializeField]
    private string _saveKey;
    [SerializeField]
    private Pip _pipTemplate;

    public bool _pCanWatchAd
    {
        get
        {
            // True while fewer watches are recorded than allowed; an expired entry still counts
            // until UpdateTimeSpans removes it.
            return _adsWatched == null || _adsWatched.Count < _numAllowed;
        }
    }


    /// <summary>
    /// Until Awake has finished, every public entry point, HandleSessionStart and
    /// PrepareForSessionEnd return early.
    /// </summary>
    private bool _setUp = false;


    private int _numAllowed;
    private int _period; // hours

    private bool _firstLateUpdate = true;

    private bool _isPausingForAd;

    private TimeSpan _timeSpanPeriod;

    private List<DateTime> _adsWatched;
    private List<Pip> _pips;

    // unity callbacks

    void Awake()
    {
        _adsWatched = new List<DateTime>();

        // An unrecognised key only logs a warning and leaves the count and period at 0, so no pips
        // are built and the period is zero.
        switch(_saveKey)
        {
            case "LA_HE_":
            {
                _numAllowed = GameData._pInstance._pLimitedAdHatchEggNumber;
                _period = GameData._pInstance._pLimitedAdHatchEggPeriod;
            }
            break;
            case "LA_BE_":
            {
                _numAllowed = GameData._pInstance._pLimitedAdBuyEggNumber;
                _period = GameData._pInstance._pLimitedAdBuyEggPeriod;
            }
            break;
            default:
            {
                Debug.LogWarning("LimitedAdPips - SAVE KEY NOT RECOGNISED");
            }
            break;
        }

        _timeSpanPeriod = new TimeSpan(_period, 0 ,0);

        InstantiatePips();
        
        _setUp = true;

        // Runs after _setUp is set, because HandleSessionStart returns early otherwise.
        HandleSessionStart();
    }
    
    void Start()
    {
        OnWatchedQueueChange();
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Redraws the pips once more on the first LateUpdate, as well as in Start.
    /// </summary>
    void LateUpdate()
    {
        if ( _firstLateUpdate )
        {
            OnWatchedQueueChange();
            _firstLateUpdate = false;
        }

    }

    void OnApplicationPause ( bool pause )
    {
        if ( !pause )
        {
            if ( !_isPausingForAd )
            {
                HandleSessionStart();
            }
        }
        else
        {
            // If we are showing a full screen ad, then let the system pause and keep our progress going
            if ( ( PrinoLix.Ads.AdFacade._pInstance != null )
                 && PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd )
            {
                // Records that the pause came from a full-screen ad, so the matching resume skips
                // the reload and the in-memory list carries on.
                _isPausingForAd = true;
            }
            else
            {
                // Otherwise, the user wants to keep using the app
                _isPausingForAd = false;
                PrepareForSessionEnd();
            }
        }
    }

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }

    // end unity callbacks

    public void OnAdWatched()
    {
        if ( !_setUp )
            return;
        
        // Inserting at Count appends the new time, keeping the list oldest first; the list is then
        // saved straight away.
        _adsWatched.Insert ( _adsWatched.Count, InternetTime._pFallbackNow );

        PrepareForSessionEnd();

        OnWatchedQueueChange();
    }

    public void OnScreenShown()
    {
        if ( !_setUp )
            return;
        
        OnWatchedQueueChange();
    }

    public void UpdateTimeSpans()
    {
        if ( !_setUp )
            return;

        if( _adsWatched == null || _adsWatched.Count <= 0 )
        {
            return;
        }

        // Only the oldest entry is checked, and at most one is removed per call. For example, with
        // a 4 hour period a watch at 10:00 drops out on the first call at or after 14:00, and a
        // second expired entry waits for the next call.
        if ( InternetTime._pFallbackNow - _adsWatched[0] >= _timeSpanPeriod )
        {
            _adsWatched.RemoveAt(0);
        }
        
        OnWatchedQueueChange();
    }

    private void OnWatchedQueueChange()
    {
        if ( !_setUp )
            return;

        int newNumberWatched = _adsWatched == null ? 0 : _adsWatched.Count;

        if( _pips == null )
        {
            return;
        }

        for ( int i = 0; i < _pips.Count; i++ )
        {
            // Pips light from the first: with 2 watches and 3 pips, pips 0 and 1 are on and pip 2
            // is off.
            bool needsToBeOn = i < newNumberWatched;

            if( _pips[i] == null )
            {
                continue;
            }

            if ( _pips[i]._pIsOn != needsToBeOn )
            {
                _pips[i].TurnOn ( needsToBeOn );
            }
        }
    }

    private void HandleSessionStart()
    {
		if(!_setUp)
		{
			return;
		}
		
        if( _adsWatched == null )
        {
            _adsWatched = new List<DateTime>();
        }
        else
        {
            _adsWatched.Clear();
        }

        if( !PlayerPrefs.HasKey( _saveKey ) )
        {
            return;
        }
        
        string allDates = PlayerPrefs.GetString( _saveKey );

        string[] dates = allDates.Split('|');

        if( dates == null )
        {
            return;
        }

        for( int i = 0; i < dates.Length; i++ )
        {
            // ParseExact throws a FormatException for any entry not in the save format.
            DateTime date = DateTime.ParseExact( dates[i], FORMAT_SAVE_LOAD, CultureInfo.InvariantCulture );
            _adsWatched.Add ( date );
        }
        
        OnWatchedQueueChange();
    }

    private void PrepareForSessionEnd()
    {
		if(!_setUp)
		{
			return;
		}
		
        string prepWatched = "";

        // With no watches the key is deleted rather than saved.
        if( _adsWatched == null || _adsWatched.Count <= 0 )
        {
            PlayerPrefs.DeleteKey( _saveKey );
            return;
        }

        for ( int i = 0; i < _adsWatched.Count; i++ )
        {
            if ( i > 0 )
            {
                prepWatched += "|";
            }
            prepWatched += _adsWatched[i].ToString( FORMAT_SAVE_LOAD, CultureInfo.InvariantCulture );
        }

        PlayerPrefs.SetString( _saveKey, prepWatched );
        PlayerPrefs.Save();
    }

    private void InstantiatePips()
    {
		if(_pipTemplate==null)
		{
			return;
		}
		
        // Existing pips are destroyed before rebuilding, so calling this again does not double
        // them.
        if ( _pips != null )
        {
            for ( int i = _pips.Count - 1; i >= 0; i-- )
            {
                if ( _pips[i] == null )
                    continue;

                Destroy( _pips[i].gameObject );
            }

            _pips.Clear();
        }
        else
        {
            _pips = new List<Pip>();
        }

        for ( int i = 0; i < _numAllowed; i++ )
        {
            GameObject clone = Instantiate( _pipTemplate.gameObject );
            if ( clone == null )
            {
                continue;
            }
            
            Pip pip = clone.GetComponent<Pip>();
            if ( pip == null )
            {
                Destroy( clone );
                continue;
            }

            clone.SetActive( true );
            pip.TurnOn(false);
            // Each clone goes under the template's parent and keeps its local layout; the template
            // itself is not added to the list.
            pip.transform.SetParent( _pipTemplate.transform.parent, false );
            _pips.Add( pip );
        }
    }
}
