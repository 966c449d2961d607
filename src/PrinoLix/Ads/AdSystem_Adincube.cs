/*
 * An AdSystemBase whose explicit IAdSystem members forward to the base class's prepare, show, hide
 * and error methods, running CheckAskUserConsent before each prepare and show. Its consent
 * callbacks log and mark consent as asked, and its error callbacks log the code before calling the
 * base error handlers. It reports _pWantActive false, supports no ad type and returns false from
 * Initialise, so AdFacade deactivates it and never picks it.
 */
using System;
using UnityEngine;

namespace PrinoLix.Ads {
public class AdSystem_Adincube : AdSystemBase, IAdSystem {
	private const string LOG_TAG = "[AdSystem_Adincube] ";

	//================================================================================
	// Inspector data

	[SerializeField] private string _androidAppKey;
	[SerializeField] private string _iosAppKey;
	[SerializeField] private int _bannerSize;
	[SerializeField] private int _bannerPos;

	//================================================================================
	// Variables

	private bool _hasAskedUserConsent;

	//================================================================================
	// MonoBehaviour

	protected override void Awake() {
		base.Awake();
	}

	private void OnEnable() {
	}

	private void OnDisable() {
	}

	//================================================================================
	// Private
	private void CheckAskUserConsent() {
		// Returns at once when consent has been answered; accept and decline set the flag, while
		// an error leaves it false.
		if (_hasAskedUserConsent) {
			return;
		}
	}

	private void OnUserConsentAccepted() {
		Debug.Log(LOG_TAG + "OnUserConsentAccepted");
		_hasAskedUserConsent = true;
	}

	private void OnUserConsentDeclined() {
		Debug.Log(LOG_TAG + "OnUserConsentDeclined");
		_hasAskedUserConsent = true;
	}

	private void OnUserConsentError(string errorCode) {
		Debug.Log(LOG_TAG + "OnUserConsentError: " + errorCode);
	}

	/// <summary>
	/// The string overloads log the code, then call the parameterless base-class handler.
	/// </summary>
	private void OnInterstitialAdError(string errorCode) {
		Debug.Log(LOG_TAG + "OnInterstitialAdError: " + errorCode);
		OnInterstitialAdError();
	}

	private void OnBannerAdError(string errorCode) {
		Debug.Log(LOG_TAG + "OnBannerAdError: " + errorCode);
		OnBannerAdError();
	}

	/// <summary>
	/// Fetch failures and playback failures both reach the same base handler, so AdSystemBase
	/// treats them alike.
	/// </summary>
	private void OnRewardVideoFetchError(string errorCode) {
		Debug.Log(LOG_TAG + "OnRewardVideoFetchError: " + errorCode);
		OnRewardVideoAdError();
	}

	private void OnRewardVideoError(string errorCode) {
		Debug.Log(LOG_TAG + "OnRewardVideoError: " + errorCode);
		OnRewardVideoAdError();
	}

	/// <summary>
	/// No network name is reported, so AdFacade's network properties pass null through.
	/// </summary>
	private string GetAdNetwork(EAdType adType) {
		return null;
	}

	//================================================================================
	// IAdSystem

	string IAdSystem._pAdSystemId { get { return "AdinCube"; } }
	/// <summary>
	/// Reporting false makes AdFacade.FindActiveSystems deactivate this component's game object
	/// instead of listing it.
	/// </summary>
	bool IAdSystem._pWantActive { get { return false; } }

	bool IAdSystem.Initialise(Action onComplete) {
		// Returning false tells AdFacade.Init that nothing is pending, so Init ends this system's
		// job itself; onComplete is not called.
		return false;
	}

	void IAdSystem.SetUserAge(int age) {
	}

	void IAdSystem.SetPersonalizedAdConsent(bool consent) {
	}

	bool IAdSystem.SupportsAdType(EAdType adType) {
		// No ad type is supported, so AdFacade.ChooseSystemForAdType never selects this system.
		return false;
	}

	EAdState IAdSystem.GetAdState(EAdType adType) {
		return GetAdState(adType);
	}

	string IAdSystem.GetAdNetwork(EAdType adType) {
		return GetAdNetwork(adType);
	}

	bool IAdSystem.PrepareInterstitial() {
		CheckAskUserConsent();
		return PrepareInterstitial();
	}

	bool IAdSystem.PrepareBanner() {
		CheckAskUserConsent();
		return PrepareBanner();
	}

	bool IAdSystem.PrepareRewardVideo() {
		CheckAskUserConsent();
		return PrepareRewardVideo();
	}

	bool IAdSystem.ShowInterstitial(Action onShown, Action onClick, Action onContinue) {
		CheckAskUserConsent();
		return ShowInterstitial(onShown, onClick, onContinue);
	}

	bool IAdSystem.ShowBanner(Action onShown, Action onClick) {
		CheckAskUserConsent();
		return ShowBanner(onShown, onClick);
	}

	bool IAdSystem.HideBanner() {
		// Unlike prepare and show, hiding skips CheckAskUserConsent.
		return HideBanner();
	}

	bool IAdSystem.ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete) {
		CheckAskUserConsent();
		return ShowRewardVideo(onShown, onClick, onContinue, onComplete);
	}

	void IAdSystem.OnInterstitialError() {
		// Errors reported through AdFacade reach the same base handlers as the string callbacks
		// above.
		OnInterstitialAdError();
	}

	void IAdSystem.OnRewardVideoError() {
		OnRewardVideoAdError();
	}

	MirevexDebugMenu IAdSystem.CreateDebugMenu() {
		return null;
	}
}
}
