using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Popup that celebrates a newly discovered Nommie level: its icon, name and level (shown one-based). The
/// board sets _pLevel and _pAllowTap before showing it. With taps allowed a tap closes it once it has faded in;
/// otherwise it closes by itself after a short while.
/// </summary>
public class ScreenNommieDiscovered : ScreenFadingPopup
{
	/// <summary>Seconds the popup stays up when it may not be tapped away.</summary>
	private const float AUTO_CLOSE_TIME = 2.5f;

	private static ScreenNommieDiscovered _instance;

	public static ScreenNommieDiscovered _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private Image _nommieImage = null;
	[SerializeField]
	private Image _nommieLevelBg = null;
	[SerializeField]
	private TextMeshProUGUI _nommieLevelText = null;
	[SerializeField]
	private TextMeshProUGUI _nommieNameText = null;
	[SerializeField]
	private RectTransform _raysRect = null;
	[SerializeField]
	private Animation _animation = null;

	private float _rotateSpeed = 50.0f;
	private float _timeShown;

	/// <summary>The discovered level (zero-based, as the board counts it).</summary>
	public int _pLevel { get; set; }

	/// <summary>Whether a tap may close the popup.</summary>
	public bool _pAllowTap { get; set; }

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

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_timeShown = 0.0f;

		if (_nommieLevelText != null)
		{
			_nommieLevelText.text = (_pLevel + 1).ToString();
		}

		if (GameData._pInstance != null)
		{
			if (_nommieImage != null)
			{
				_nommieImage.sprite = GameData._pInstance.GetMonsterIconSprite(_pLevel);
			}
			if (_nommieLevelBg != null)
			{
				_nommieLevelBg.color = GameData._pInstance.GetMonsterColour(_pLevel);
			}
			if (_nommieNameText != null)
			{
				_nommieNameText.text = GameData._pInstance.GetMonsterDisplayNameNode(_pLevel);
			}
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

	protected override void Update()
	{
		base.Update();

		if (_raysRect != null)
		{
			_raysRect.Rotate(0.0f, 0.0f, _rotateSpeed * Time.deltaTime);
		}

		_timeShown += Time.deltaTime;
		if (!_pAllowTap && !_pIsExiting && _timeShown >= AUTO_CLOSE_TIME)
		{
			Exit();
		}
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		isHandled = true;
		BtnTapToContinue();
	}

	/// <summary>The full-screen tap; ignored until the popup has faded in, or when taps are not allowed.</summary>
	public void BtnTapToContinue()
	{
		if (_pIsExiting || !_pAllowTap || !_pIsFadedIn)
		{
			return;
		}

		Exit();
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
