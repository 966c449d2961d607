using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Popup shown after a boss is beaten: the boss's name and picture, and the hat OmNom won. The level
/// transition waits while it is up (OmNomController holds it when the boss falls); closing it lets the transition
/// go on.
/// </summary>
public class Screen_HatUnlocked : ScreenFadingPopup
{
	private static Screen_HatUnlocked _instance;

	public static Screen_HatUnlocked _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private TextMeshProUGUI _bossNameText = null;
	[SerializeField]
	private Image _bossImage = null;
	/// <summary>One picture per boss type, indexed as ControllerBoss counts them.</summary>
	[SerializeField]
	private Sprite[] _bossSprites = null;
	[SerializeField]
	private TextMeshProUGUI _hatNameText = null;
	[SerializeField]
	private Image _hatImage = null;
	[SerializeField]
	private Animation _animation = null;
	[SerializeField]
	private Animation _btnContinueAnim = null;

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

		// The hat OmNomController unlocked when the boss fell; with every hat owned none was won, and none is shown.
		Hat hat = OmNomController._pInstance != null ? OmNomController._pInstance.GetHatByType(OmNomController._pLastRandomUnlockedHatType) : null;
		_hatNameText.text = hat != null ? LocalisationFacade.Instance?.GetString(hat._pNameNode) : string.Empty;
		_hatImage.sprite = hat != null ? hat._pSprite : null;
		_hatImage.enabled = hat != null;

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
		if (_pIsExiting)
		{
			return;
		}

		Exit(PlayButtonAnimation(_btnContinueAnim));
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
