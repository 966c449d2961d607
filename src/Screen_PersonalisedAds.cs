/*
 * A popup asking whether ads may be personalised. Accept or Deny passes the choice to
 * ProjectAdFacade.SetAdPermission and then starts the exit. Update waits out the pressed button's
 * animation, fades the canvas group to zero at 4 per second and ends the flow. A swirl transform
 * turns continuously at 60 degrees per second while the screen updates.
 */
using PrinoLix.Analytics;
using UnityEngine;

public class Screen_PersonalisedAds : ScreenBaseProject
{
	public static Screen_PersonalisedAds _pInstance
	{
		get
		{
			return Screen_PersonalisedAds._instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Only the first instance is kept. A later Awake does not replace it.
		if (Screen_PersonalisedAds._instance == null)
		{
			Screen_PersonalisedAds._instance = this;
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		if (this._canvasGroup != null)
		{
			this._canvasGroup.alpha = 0f;
		}
		this._animation.Play();
		this._exiting = false;
	}

	protected override void Update()
	{
		base.Update();
		if (!this._exiting)
		{
			if (this._canvasGroup != null)
			{
				this._canvasGroup.alpha = Mathf.Clamp01(this._canvasGroup.alpha + Time.deltaTime * 4f);
			}
		}
		else
		{
			this._fadeDelay = Mathf.Max(this._fadeDelay - Time.deltaTime, 0f);
			// The fade-out waits until the button animation delay has run out.
			if (this._fadeDelay == 0f && this._canvasGroup != null)
			{
				this._canvasGroup.alpha = Mathf.Clamp01(this._canvasGroup.alpha - Time.deltaTime * 4f);
				// Clamp01 makes exactly zero reachable, so this equality check is met at the end
				// of the fade.
				if (this._canvasGroup.alpha == 0f)
				{
					this.EndFlow(null);
				}
			}
		}
		if (this._transformSwirl != null)
		{
			this._transformSwirl.Rotate(0f, 0f, -(Time.deltaTime * 60f));
		}
	}

	private void OnDestroy()
	{
		// The static reference is cleared on destroy, so _pInstance returns null afterwards.
		if (Screen_PersonalisedAds._instance != null)
		{
			Screen_PersonalisedAds._instance = null;
		}
	}

	public void BtnAcceptAds()
	{
		// This guard blocks a second choice once one is made, so SetAdPermission runs once per
		// show.
		if (this._exiting)
		{
			return;
		}
		this._exiting = true;
		ProjectAdFacade.SetAdPermission(true);
		this._fadeDelay = this.PlayButtonAnimation(this._animationBtnAccept);
		SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
	}

	public void BtnDenyAds()
	{
		if (this._exiting)
		{
			return;
		}
		this._exiting = true;
		ProjectAdFacade.SetAdPermission(false);
		this._fadeDelay = this.PlayButtonAnimation(this._animationBtnDeny);
		SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
	}

	private static Screen_PersonalisedAds _instance;

	[SerializeField]
	private Transform _transformSwirl;

	[SerializeField]
	private CanvasGroup _canvasGroup;

	[SerializeField]
	private Animation _animation;

	[SerializeField]
	private Animation _animationBtnAccept;

	[SerializeField]
	private Animation _animationBtnDeny;

	private bool _exiting;

	private float _fadeDelay;

	private const string DEBUG_LOG_PREFIX = "[Screen_PersonalisedAds] ";
}
