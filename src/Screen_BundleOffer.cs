using UnityEngine;

/// <summary>
/// Popup that offers one bundle over the HUD: the welcome bundle, the current level bundle or the super bundle,
/// as ControllerBundles sets _pBundleToShow before opening it. The bundle's slot shows it and runs its purchase;
/// the popup closes from its close button, or by itself once the bundle has been bought.
/// </summary>
public class Screen_BundleOffer : ScreenFadingPopup
{
	public enum eBundleTypeToShow
	{
		WELCOME_BUNDLE,
		LEVEL_BUNDLE,
		SUPER_BUNDLE,
	}

	private const string DEBUG_LOG_PREFIX = "[Screen_BundleOffer] ";

	/// <summary>After a purchase the slot plays its purchased animation before the popup fades.</summary>
	private const float PURCHASED_CLOSE_DELAY = 2.2f;

	private static Screen_BundleOffer _instance;

	public static Screen_BundleOffer _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private LevelBundleSlot _bundleSlot = null;
	[SerializeField]
	private Animation _btnCloseAnim = null;

	private Bundle _bundle;

	public eBundleTypeToShow _pBundleToShow { get; set; }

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

		_bundle = GetBundleToShow();
		if (_bundleSlot == null)
		{
			_bundleSlot = GetComponentInChildren<LevelBundleSlot>(true);
		}

		if (_bundle == null || _bundleSlot == null)
		{
			// Nothing to offer: the popup closes again at once.
			Debug.LogWarning(DEBUG_LOG_PREFIX + "No " + _pBundleToShow + " to show");
			Exit();
			return;
		}

		_bundleSlot.Setup(_bundle);
	}

	private Bundle GetBundleToShow()
	{
		if (ControllerBundles._pInstance == null)
		{
			return null;
		}

		switch (_pBundleToShow)
		{
			case eBundleTypeToShow.WELCOME_BUNDLE:
				return ControllerBundles._pInstance._pCurrentWelcomeBundle;
			case eBundleTypeToShow.LEVEL_BUNDLE:
				return ControllerBundles._pInstance._pCurrentLevelBundle;
			case eBundleTypeToShow.SUPER_BUNDLE:
				return GameData._pInstance != null && GameData._pInstance._bundles != null ? GameData._pInstance._bundles._pSuperBundleInGame : null;
			default:
				return null;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (!_pIsExiting && _bundle != null && ControllerBundles.HasPurchased(_bundle._pProductId))
		{
			Exit(PURCHASED_CLOSE_DELAY);
		}
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		isHandled = true;
		BtnClose();
	}

	public void BtnClose()
	{
		if (_pIsExiting)
		{
			return;
		}

		Exit(PlayButtonAnimation(_btnCloseAnim));
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiBack");
		}
	}
}
