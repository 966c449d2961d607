using UnityEngine;
using ZBMS;

/// <summary>
/// Overlay that hosts a banner of the banner SDK (cross promotion or interstitial) on its own canvas. ControllerBMS
/// sets the banner type and opens it; once it is up the banner is shown on the canvas, and the overlay closes
/// when the banner does (the popup's onClosed then continues the caller's flow).
/// </summary>
public class Screen_BMSOverlay : ScreenBaseProject
{
	private const string DEBUG_LOG_PREFIX = "[Screen_BMSOverlay] ";

	private static Screen_BMSOverlay _instance;

	public static Screen_BMSOverlay _pInstance
	{
		get { return _instance; }
	}

	/// <summary>The banner to show; set before the overlay opens.</summary>
	public static Banner.Type _pBMSBannerType { get; set; }

	[SerializeField]
	private Canvas _bannerCanvas = null;

	private bool _bannerShowing;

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

	/// <summary>The banner goes up once the overlay is shown; it may close at once, which closes the overlay.</summary>
	protected override void OnScreenShowComplete()
	{
		base.OnScreenShowComplete();

		if (ControllerBMS._pInstance == null || _pBMSBannerType == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "No banner to show");
			EndFlow();
			return;
		}

		_bannerShowing = true;
		ControllerBMS._pInstance.ShowBannerOnCanvas(_pBMSBannerType, _bannerCanvas, OnBannerClosed);
	}

	/// <summary>The banner handles the back button itself (it has its own close); the overlay swallows it.</summary>
	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		isHandled = true;
	}

	private void OnBannerClosed()
	{
		if (!_bannerShowing)
		{
			return;
		}

		_bannerShowing = false;
		EndFlow();
	}
}
