/*
 * Routes AdSystemBase's ad operations to the FakeAdsInEditor singleton. Awake installs delegates
 * for ready checks, prepare, show and hide that call into it and pass back the base class's ready,
 * shown, clicked, closed and completed handlers. The IAdSystem members forward to base methods,
 * while the system asks not to be active, supports no ad type and reports one fixed network name.
 */
using System;
using UnityEngine;

namespace PrinoLix.Ads {
public class AdSystem_FakeInEditor : AdSystemBase, IAdSystem {
	private const string LOG_TAG = "[AdSystem_FakeInEditor] ";

	//================================================================================
	// MonoBehaviour Methods

	protected override void Awake() {
		base.Awake();

		// Each lambda reads FakeAdsInEditor._pInstance when it runs, not when Awake runs, so the
		// fake singleton only has to exist by the time an ad is checked, prepared or shown.
		_pInterstitialAdReady = () => { return FakeAdsInEditor._pInstance._pInterstitialReady; };

		_pPrepareInterstitialAd = () => {
			FakeAdsInEditor._pInstance.PrepareInterstitial(OnInterstitialAdReady);
		};

		_pShowInterstitialAd = () => {
			// The base class's closed handler is handed over as the fake's continue callback.
			FakeAdsInEditor._pInstance.ShowInterstitial(OnInterstitialAdShown, OnInterstitialAdClicked, OnInterstitialAdClosed);
		};

		_pPrepareBannerAd = () => {
			FakeAdsInEditor._pInstance.PrepareBanner(OnBannerAdReady);
		};

		_pShowBannerAd = () => {
			FakeAdsInEditor._pInstance.ShowBanner(OnBannerAdShown, OnBannerAdClicked);
		};

		_pHideBannerAd = () => {
			FakeAdsInEditor._pInstance.HideBanner();
		};

		_pRewardVideoAdReady = () => { return FakeAdsInEditor._pInstance._pRewardVideoReady; };

		_pPrepareRewardVideoAd = () => {
			FakeAdsInEditor._pInstance.PrepareRewardVideo(OnRewardVideoAdReady);
		};

		_pShowRewardVideoAd = () => {
			// Closed and completed stay separate callbacks, matching continue and complete in
			// IAdSystem.ShowRewardVideo.
			FakeAdsInEditor._pInstance.ShowRewardVideo(OnRewardVideoAdShown, OnRewardVideoAdClicked, OnRewardVideoAdClosed, OnRewardVideoAdCompleted);
		};
	}

	//================================================================================
	// IAdSystem

	string IAdSystem._pAdSystemId { get { return "FakeInEditor"; } }
	/// <summary>
	/// With false here, AdFacade deactivates this object during FindActiveSystems.
	/// </summary>
	bool IAdSystem._pWantActive { get { return false; } }

	bool IAdSystem.Initialise(Action onComplete) {
		// Returning false makes AdFacade.Init end this system's job itself.
		return false;
	}

	void IAdSystem.SetUserAge(int age) {
	}

	void IAdSystem.SetPersonalizedAdConsent(bool consent) {
	}

	bool IAdSystem.SupportsAdType(EAdType adType) {
		return false;
	}

	EAdState IAdSystem.GetAdState(EAdType adType) {
		return GetAdState(adType);
	}

	string IAdSystem.GetAdNetwork(EAdType adType) {
		// Same network name for every ad type.
		return "FakeAdsInEditor";
	}

	bool IAdSystem.PrepareInterstitial() {
		return PrepareInterstitial();
	}

	bool IAdSystem.PrepareBanner() {
		return PrepareBanner();
	}

	bool IAdSystem.PrepareRewardVideo() {
		return PrepareRewardVideo();
	}

	bool IAdSystem.ShowInterstitial(Action onShown, Action onClick, Action onContinue) {
		return ShowInterstitial(onShown, onClick, onContinue);
	}

	bool IAdSystem.ShowBanner(Action onShown, Action onClick) {
		return ShowBanner(onShown, onClick);
	}

	bool IAdSystem.HideBanner() {
		return HideBanner();
	}

	bool IAdSystem.ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete) {
		return ShowRewardVideo(onShown, onClick, onContinue, onComplete);
	}

	void IAdSystem.OnInterstitialError() {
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
