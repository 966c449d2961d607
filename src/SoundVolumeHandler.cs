/*
 * Keeps the music and sound-effect volumes, applies them to the audio mixer through SoundFacade
 * and stores them in PlayerPrefs. The initialisation proxy calls OnStartInitialising, which loads
 * the saved values and pushes them to the mixer. Callers can then ask for mute or unmute through a
 * BooleanStateRequests object, whose callback drives SetMutedByRequest. While muted, the pre-mute
 * volumes sit in the cached fields, and Save writes those instead of the near-silent live values.
 * Saving happens on pause and quit. Values are reloaded on resume, unless the pause came from a
 * full-screen ad.
 */
using PrinoLix.Ads;
using UnityEngine;
using UnityEngine.Audio;

public class SoundVolumeHandler : MonoBehaviour, InitialisationProxy.ITarget
{
    #region static Variables
    private const string DEBUG_LOG_PREFIX = "[SoundVolumeHandler] ";

    /// Save Pref names.
    private const string SAVE_PREFS_MUSIC_VOLUME = "SOUND_MV";
    private const string SAVE_PREFS_SFX_VOLUME = "SOUND_SFXV";

    /// The max volume allowed for the music
    private const float MUSIC_MAX_VOLUME = 0.8f;

    /// The max volume allowed for the sound effects
    private const float SFX_MAX_VOLUME = 1.0f;

    /// Singleton instance
    private static SoundVolumeHandler _instance;
    #endregion

    #region Variables
    /// <summary>
    /// Slider-scale volumes, not mixer values. They start at the maximums and are kept clamped to
    /// [0.001, max] once a Set*Volume call succeeds.
    /// </summary>
    private float _musicVolume = MUSIC_MAX_VOLUME;
    private float _sfxVolume = SFX_MAX_VOLUME;

    /// <summary>
    /// Set on each pause, so that a resume after a full-screen ad skips reloading from PlayerPrefs.
    /// </summary>
    private bool _isPausingForAd = false;

    /// <summary>
    /// Mirrors the state last applied by SetMutedByRequest. The request object reads it back
    /// through the getter lambda passed in Awake.
    /// </summary>
    private bool _isMutedByRequest = false;
    private BooleanStateRequests _muteRequests;
    #endregion


    #region Properties

    /// Get instance.
    public static SoundVolumeHandler _pInstance
    {
        get { return _instance; }
    }

    /// Sound music max value getter
    public float _pMusicMaxVolume
    {
        get { return MUSIC_MAX_VOLUME; }
    }

    /// Sound SFX max value getter
    public float _pSfxMaxVolume
    {
        get { return SFX_MAX_VOLUME; }
    }

    #endregion


    #region ITarget interface property	

    /// Initialisation state.
    private InitialisationState _initialisationState;
    InitialisationState InitialisationProxy.ITarget._pInitialisationState
    {
        get
        {
            return _initialisationState;
        }
        set
        {
            _initialisationState = value;
        }
    }

    #endregion
    #region MonoBehaviour

    /// <summary>
    /// Volumes captured just before a requested mute. They are restored on unmute and used by Save
    /// while muted.
    /// </summary>
    private float _cachedMusicVolume;
    private float _cachedSfxVolume;
    /// Initial setup.
    void Awake()
    {
        // The first instance becomes the singleton. Later instances still build their own request
        // object but are not reachable through _pInstance.
        if (_instance == null)
        {
            _instance = this;
        }

        // The first lambda applies a resolved mute state. The second reports the current one, so
        // the request object can compare against it.
        _muteRequests = new BooleanStateRequests((bool wantMuted) =>
        {
            SetMutedByRequest(wantMuted);
        }, () => _isMutedByRequest,
            false,
            BooleanStateRequests.ERequestField.SOURCE);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns the live values. While muted these are the clamped minimum of 0.001, not the user's
    /// setting.
    /// </summary>
    public void GetVolumeSliderValues(out float musicVolume, out float sfxVolume)
    {
        musicVolume = _musicVolume;
        sfxVolume = _sfxVolume;
    }

    /// Set the music volume.

    public void SetMusicVolume(float volume)
    {
        // If no facade exists, nothing changes, including the stored _musicVolume.
        if (!IsSoundFacadeValid())
        {
            return;
        }

        // The lower bound keeps Mathf.Log finite. Mathf.Log is the natural log, so 0.8 gives about
        // -4.46 and 0.001 gives about -138.2 on the mixer parameter.
        volume = Mathf.Clamp(volume, .001f, MUSIC_MAX_VOLUME);
        // Logarithmic volume change
        SoundFacade._pInstance?.mixerMusicMaster?.audioMixer?.SetFloat("MusicMasterVolume", Mathf.Log(volume) * 20.0f);

        _musicVolume = volume;
    }

    /// Set the sfx volume.

    public void SetSFXVolume(float volume)
    {
        if (!IsSoundFacadeValid())
        {
            return;
        }
        // Same clamping and natural-log mapping as the music path. The top is 1.0 here, which maps
        // to 0.
        volume = Mathf.Clamp(volume, .001f, SFX_MAX_VOLUME);

        // Logarithmic volume change
        SoundFacade._pInstance?.SetSFXChannelVolumeDB("SFXMaster", Mathf.Log(volume) * 20.0f);

        _sfxVolume = volume;
    }

    #region Mute Requests

    public void RequestMute(object requester)
    {
        if (_muteRequests == null)
        {
            Debug.LogError($"[SoundVolumeHandler] RequestMuted: Can't request atm");
            return;
        }
        // Repeated requests are passed on as they are. SetMutedByRequest ignores any that match
        // the current state.
        _muteRequests.RequestState(true, requester);
    }

    public void RequestUnmute(object requester)
    {
        if (_muteRequests == null)
        {
            Debug.LogError($"[SoundVolumeHandler] RequestUnmute: Can't request atm");
            return;
        }
        _muteRequests.RequestState(false, requester);
    }

    #endregion


    /// Check if SoundFacade exists.
    public bool IsSoundFacadeValid()
    {
        bool exists = SoundFacade._pInstance != null;

        if (!exists)
        {
            Debug.LogError("Sound Facade instance not set.");
        }

        return exists;
    }

    /// Save settings.
    private void Save()
    {
        // While muted by request, the user's volumes are the cached ones.
        PlayerPrefs.SetFloat(SAVE_PREFS_MUSIC_VOLUME, _isMutedByRequest ? _cachedMusicVolume : _musicVolume);
        PlayerPrefs.SetFloat(SAVE_PREFS_SFX_VOLUME, _isMutedByRequest ? _cachedSfxVolume : _sfxVolume);
        PlayerPrefs.Save();
    }

    /// Load settings.
    private void Load()
    {
        // Only the fields change here. The mixer sees the values only when SetMusicVolume or
        // SetSFXVolume is called, as in OnStartInitialising.
        _musicVolume = PlayerPrefs.GetFloat(SAVE_PREFS_MUSIC_VOLUME, MUSIC_MAX_VOLUME);
        _sfxVolume = PlayerPrefs.GetFloat(SAVE_PREFS_SFX_VOLUME, SFX_MAX_VOLUME);
    }

    void OnDestroy()
    {
        // Reset singleton.
        if (_instance != null)
        {
            _instance = null;
        }
    }

    /// Pause.
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Records whether the pause comes from a full-screen ad, then saves either way.
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            Save();
        }
        else
        {
            if (!_isPausingForAd)
            {
                Load();
            }
        }
    }

    /// Application quit.
    void OnApplicationQuit()
    {
        Save();
    }
    #endregion



    #region ITarget interface
    /// Start initialising.
	public void OnStartInitialising()
    {
        // Everything runs synchronously, so the state is already FINISHED by the first
        // OnUpdateInitialising poll.
        _initialisationState = InitialisationState.INITIALISING;

        Load();
        // Re-applying the loaded values also clamps them and sets the mixer parameters.
        SetMusicVolume(_musicVolume);
        SetSFXVolume(_sfxVolume);

        _initialisationState = InitialisationState.FINISHED;
    }

    /// Keep on updating.
	public InitialisationState OnUpdateInitialising()
    {
        return _initialisationState;
    }
    #endregion


    /// <summary>
    /// Muted through amount of volume
    /// </summary>
    /// <param name="wantMuted"></param>
    private void SetMutedByRequest(bool wantMuted)
    {
        // Duplicate requests are dropped, so the cached volumes are not overwritten with the muted
        // values.
        if (_isMutedByRequest == wantMuted)
        {
            return;
        }

        Debug.Log($"{DEBUG_LOG_PREFIX}SetMutedByRequest: {wantMuted}");

        if (wantMuted)
        {
            // Cache the volume first
            GetVolumeSliderValues(out _cachedMusicVolume, out _cachedSfxVolume);

            SetMusicVolume(0f);
            SetSFXVolume(0f);
        }
        else
        {
            SetMusicVolume(_cachedMusicVolume);
            SetSFXVolume(_cachedSfxVolume);
        }
        // The flag changes only after the volumes are applied, even if the facade was missing and
        // nothing was applied.
        _isMutedByRequest = wantMuted;
    }
}
