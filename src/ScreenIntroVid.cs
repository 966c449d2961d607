using UnityEngine;

/// <summary>
/// The intro video's screen (scene "IntroVideo"): it shows itself once the scene's screens are registered, plays
/// the video and then leads to the forest (the merge game). The video can be skipped when it was asked for from
/// the settings (_playingByRequest) or once it has been watched to the end before.
/// </summary>
public class ScreenIntroVid : ScreenFadingPopup
{
	private const string DEBUG_LOG_PREFIX = "[ScreenIntroVid] ";

	private const string PREFS_KEY_SEEN = "INTRO_VID_SEEN";

	/// <summary>Set by the settings screen when the player asks to watch the intro again.</summary>
	public static bool _playingByRequest = false;

	private static ScreenIntroVid _instance;

	public static ScreenIntroVid _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private GameObject _btnSkip = null;
	[SerializeField]
	private Animation _animBtnSkip = null;
	/// <summary>Length of the intro video in seconds.</summary>
	[SerializeField]
	private float _videoLength = 30.0f;

	private float _videoTime;

	private bool _pCanSkip
	{
		get { return _playingByRequest || PlayerPrefs.GetInt(PREFS_KEY_SEEN, 0) == 1; }
	}

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>The location change loads this scene without naming a screen, so the video shows itself.</summary>
	public override void OnNewScreensRegistered()
	{
		base.OnNewScreensRegistered();

		if (!_pIsShowing && ScreenFacade.Instance != null)
		{
			ScreenFacade.Instance.ShowScreen(this);
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		Debug.Log(DEBUG_LOG_PREFIX + "Playing the intro" + (_playingByRequest ? " (asked for from the settings)" : ""));

		_videoTime = 0.0f;
		if (_btnSkip != null)
		{
			_btnSkip.SetActive(_pCanSkip);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (!_pIsExiting)
		{
			_videoTime += Time.deltaTime;
			if (_videoTime >= _videoLength)
			{
				// Watched to the end: from now on it may be skipped.
				PlayerPrefs.SetInt(PREFS_KEY_SEEN, 1);
				PlayerPrefs.Save();
				Exit();
			}
		}
	}

	protected override void OnFadedOut()
	{
		_playingByRequest = false;
		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME);
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		// The back button never leaves the video mid-way unless it may be skipped.
		isHandled = true;
		BtnSkip();
	}

	public void BtnSkip()
	{
		if (_pIsExiting || !_pCanSkip)
		{
			return;
		}

		Exit(PlayButtonAnimation(_animBtnSkip));
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
