using UnityEngine;

/// <summary>
/// A popup (or screen) whose canvas group fades in when it shows. Once Exit is called it waits out the delay (its
/// button's animation), fades out at the same speed and ends its flow (OnFadedOut).
/// </summary>
public abstract class ScreenFadingPopup : ScreenBaseProject
{
	/// <summary>Alpha per second: a quarter of a second for a full fade.</summary>
	private const float FADE_SPEED = 4.0f;

	[SerializeField]
	private CanvasGroup _canvasGroup = null;

	private float _screenAlpha;
	private float _fadeDelay;
	private bool _exit;
	private bool _finished;

	/// <summary>Closing has been asked for.</summary>
	protected bool _pIsExiting
	{
		get { return _exit; }
	}

	protected bool _pIsFadedIn
	{
		get { return _screenAlpha >= 1.0f; }
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_screenAlpha = 0.0f;
		_fadeDelay = 0.0f;
		_exit = false;
		_finished = false;
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0.0f;
		}
	}

	/// <summary>Closes the popup after the delay.</summary>
	protected void Exit(float delay = 0.0f)
	{
		_exit = true;
		_fadeDelay = delay;
	}

	/// <summary>Faded out after Exit: the popup's flow ends.</summary>
	protected virtual void OnFadedOut()
	{
		EndFlow();
	}

	protected override void Update()
	{
		base.Update();

		if (!_exit)
		{
			_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * FADE_SPEED);
		}
		else
		{
			_fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
			if (_fadeDelay == 0.0f)
			{
				_screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * FADE_SPEED);
				if (_screenAlpha == 0.0f && !_finished)
				{
					_finished = true;
					OnFadedOut();
				}
			}
		}

		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}
	}
}
