using _ContentAssets.Project.Scripts.Common;
using UnityEngine;

public class Screen_PurchaseFailPopup : ScreenBaseProject
{
	#region Member variables

	private static Screen_PurchaseFailPopup _instance;

	[SerializeField] public CanvasGroup _canvasGroup;
	[SerializeField] public Animation _animation;
	[SerializeField] public Animation _animationButton;

	private float _screenAlpha;

	/// <summary>
	/// True after the flow has ended.
	/// Used to prevent multiple calls to end flow.
	/// </summary>
	private bool _finished;

	/// <summary>
	/// True after the user has pressed the continue button.
	/// Used to prevent multiple exit presses and animate it out.
	/// </summary>
	private bool _exit;

	/// <summary>
	/// Time until the screen will fade out. Used for animating button being pressed before fading.
	/// </summary>
	private float _fadeDelay;

	#endregion

	#region Properties

	public static Screen_PurchaseFailPopup _pInstance
	{
		get { return _instance; }
	}
	#endregion

	#region MonoBehaviour functions

	protected override void Awake()
	{
		// Assigned before base.Awake so the instance is already set during base initialisation; a
		// later instance replaces an earlier one.
		_instance = this;
		base.Awake();
		_exit = false;
		_finished = false;
	}


	protected override void Update()
	{
		base.Update();

		if (_exit == false)
		{
			//Animate screen in
			_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);
		}
		else
		{
			// Counts down the button press animation length returned by PlayButtonAnimation;
			// fading out only starts once it reaches zero.
			_fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);

			if (_fadeDelay == 0.0f)
			{
				//Animate screen out
				_screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * 4.0f);

				// The _finished check stops EndFlow from running again on later frames while alpha
				// stays at zero.
				if (_screenAlpha == 0.0f && _finished == false)
				{
					// Screen is invisible, end this flow
					EndFlow();
					_finished = true;
				}
			}
		}
		//set alpha for screen
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}
	}
	#endregion

	#region ScreenBaseProject functions

    protected override void OnShowScreen()
    {
		base.OnShowScreen();
        // Resets alpha and flags so a reshown popup fades in again instead of keeping the
        // faded-out state from the last exit.
        _screenAlpha= 0;
		_exit = false;
		_finished = false;

		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0.0f;
		}

		//play cutoff animation when shown
		_animation?.Stop();
		_animation?.Rewind();
		_animation?.Play();
	}
    protected override void OnExitScreen()
    {
        base.OnExitScreen();
    }

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled == true)
		{
			return;
		}
		// Marks the press as consumed so other handlers do not also react to it.
		isHandled = true;
		//use behaviour of clicking close button if hardware backbutton is pressed
		OnBtnClose();
	}
	#endregion


	#region Methods

	/// <summary>
	/// Exits flow state and play button animation
	/// </summary>
	public void OnBtnClose()
	{
		if (_exit == false)
		{
			_exit = true;
			// The fade waits for the button animation to finish.
			_fadeDelay = PlayButtonAnimation(_animationButton);

			if (SoundFacade._pExists)
				SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
    }

	#endregion
}
