using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Popup shown after a boss is beaten: the boss's name and picture, and that OmNom won a new hat. The level
/// transition waits while it is up (OmNomController holds it when the boss falls); closing it lets the transition
/// go on.
/// </summary>
public class Screen_HatUnlocked : ScreenBaseProject
{
	private static Screen_HatUnlocked _instance;

	public static Screen_HatUnlocked _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private CanvasGroup _canvasGroup = null;
	[SerializeField]
	private TextMeshProUGUI _bossNameText = null;
	[SerializeField]
	private Image _bossImage = null;
	/// <summary>One picture per boss type, indexed as ControllerBoss counts them.</summary>
	[SerializeField]
	private Sprite[] _bossSprites = null;
	[SerializeField]
	private Animation _animation = null;
	[SerializeField]
	private Animation _btnContinueAnim = null;

	private float _screenAlpha;
	private float _fadeDelay;
	private bool _exit;
	private bool _finished;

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

	public void SetBossName(string bossName)
	{
		if (_bossNameText != null)
		{
			_bossNameText.text = bossName;
		}
	}

	public void SetBossIndex(int bossIndex)
	{
		if (_bossImage != null && _bossSprites != null && bossIndex >= 0 && bossIndex < _bossSprites.Length)
		{
			_bossImage.sprite = _bossSprites[bossIndex];
		}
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

		if (_animation != null)
		{
			_animation.Rewind();
			_animation.Play();
		}

		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}

	protected override void OnExitScreen()
	{
		base.OnExitScreen();

		// The boss level's transition was held for this popup.
		ControllerEnviroMill._pIsPausingLevelTransition = false;
	}

	protected override void Update()
	{
		base.Update();

		if (!_exit)
		{
			_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);
		}
		else
		{
			_fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
			if (_fadeDelay == 0.0f)
			{
				_screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * 4.0f);
				if (_screenAlpha == 0.0f && !_finished)
				{
					_finished = true;
					EndFlow();
				}
			}
		}

		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		isHandled = true;
		BtnContinue();
	}

	public void BtnContinue()
	{
		if (_exit)
		{
			return;
		}

		_exit = true;
		_fadeDelay = PlayButtonAnimation(_btnContinueAnim);
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
