/*
 * An offline popup that keeps its own _screenAlpha and copies it onto a canvas group each frame.
 * The alpha rises at 4 per second while open. Closing by button or by the device back key sets
 * _exit. Update then waits out the button animation, lowers the alpha to zero and ends the flow
 * once, using _finished.
 */
using UnityEngine;

public class Screen_OfflinePopup : ScreenBaseProject
{
	public static Screen_OfflinePopup _pInstance
	{
		get
		{
			return Screen_OfflinePopup._instance;
		}
	}

	protected override void Awake()
	{
		// Here the instance is set before base.Awake, so it is already assigned while the base
		// Awake runs.
		Screen_OfflinePopup._instance = this;
		base.Awake();
		this._exit = false;
		this._finished = false;
	}

	protected override void Update()
	{
		base.Update();
		if (this._exit)
		{
			this._fadeDelay = Mathf.Max(this._fadeDelay - Time.deltaTime, 0f);
			if (this._fadeDelay == 0f)
			{
				this._screenAlpha = Mathf.Clamp01(this._screenAlpha - Time.deltaTime * 4f);
				// Update keeps running at zero alpha, so _finished stops EndFlow from being called
				// on every following frame.
				if (this._screenAlpha == 0f && !this._finished)
				{
					this.EndFlow(null);
					this._finished = true;
				}
			}
		}
		else
		{
			this._screenAlpha = Mathf.Clamp01(this._screenAlpha + Time.deltaTime * 4f);
		}
		if (this._canvasGroupFastGifts != null)
		{
			this._canvasGroupFastGifts.alpha = this._screenAlpha;
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		this._screenAlpha = 0f;
		this._exit = false;
		this._finished = false;
		if (this._canvasGroupFastGifts != null)
		{
			this._canvasGroupFastGifts.alpha = 0f;
		}
		// Stop, Rewind and Play restart the intro animation from its start on each show.
		Animation animation = this._animation;
		if (animation != null)
		{
			animation.Stop();
		}
		Animation animation2 = this._animation;
		if (animation2 != null)
		{
			animation2.Rewind();
		}
		Animation animation3 = this._animation;
		if (animation3 == null)
		{
			return;
		}
		animation3.Play();
	}

	protected override void OnExitScreen()
	{
		base.OnExitScreen();
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}
		// Marking the key as handled stops later handlers acting on it. It then behaves like the
		// close button.
		isHandled = true;
		this.CloseOfflinePanel_OnClick();
	}

	public void CloseOfflinePanel_OnClick()
	{
		// Repeated presses are ignored, so the button animation and sound play only once per
		// close.
		if (this._exit)
		{
			return;
		}
		this._exit = true;
		this._fadeDelay = this.PlayButtonAnimation(this._animationButton);
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
		}
	}

	private static Screen_OfflinePopup _instance;

	public CanvasGroup _canvasGroupFastGifts;

	public Animation _animation;

	public Animation _animationButton;

	private float _screenAlpha;

	private bool _finished;

	private bool _exit;

	private float _fadeDelay;
}
