using System;
using UnityEngine;

namespace PrinoLix.Ads
{
	/// <summary>
	/// Ad States
	/// </summary>
	public enum EAdState
	{
		/// <summary>
		/// NOT_READY is zero, so a default or unset state reads as not ready.
		/// </summary>
		NOT_READY = 0,
		PREPARING,
		READY,
		SHOW_REQUESTED,
		SHOWING,
	}

	/// <summary>
	/// Ad Type
	/// </summary>
	public enum EAdType
	{
		/// <summary>
		/// NULL is zero, so an unset ad type matches no real ad format.
		/// </summary>
		NULL = 0,
		INTERSTITIAL,
		BANNER,
		REWARD_VIDEO,
	}

	/// <summary>
	/// Ad System Interface
	/// </summary>
	public interface IAdSystem
	{
		/// <summary>
		/// Get the Ad System Id
		/// </summary>
		string _pAdSystemId { get; }

		/// <summary>
		/// Does the AdSystem want to be activated by the AdsFacade
		/// </summary>
		bool _pWantActive { get; }

		/// <summary>
		/// Initialise the Ad System
		/// </summary>
		/// <param name="onComplete">Called when intialisation is complete</param>
		/// <returns>
		/// True if asynchronous (will call onComplete() later),
		/// False if completed already and will not call onComplete()
		/// </returns>
		bool Initialise(Action onComplete);

		/// <summary>
		/// Tell the ad system what the current user's age is
		/// </summary>
		/// <param name="age">
		/// Current user's age as a positive integer, or 0 if age is unknown
		/// </param>
		void SetUserAge(int age);

		/// <summary>
		/// Tell the ad system whether or not to use personalized ads
		/// </summary>
		/// <param name="consent">
		/// True for personalized ads, false for generic.
		/// </param>
		void SetPersonalizedAdConsent(bool consent);

		/// <summary>
		/// Does this ad system support a particular type of ad
		/// </summary>
		/// <param name="adType">The type fo ad</param>
		/// <returns>True if ads of this type are supported</returns>
		bool SupportsAdType(EAdType adType);

		/// <summary>
		/// Get the state of an ad type
		/// </summary>
		/// <param name="adType">The Ad Type to query</param>
		/// <returns> State of the ad type </returns>
		EAdState GetAdState(EAdType adType);

		/// <summary>
		/// Get the Ad Network of the currently loaded ad
		/// </summary>
		/// <param name="adType">The Ad Type to query</param>
		/// <returns> Ad network name. May be null for no Ad network.
		/// </returns>
		string GetAdNetwork(EAdType adType);

		/// <summary>
		/// Start preparing (loading) an interstitial ad
		/// </summary>
		/// <returns>True if preparation has started</returns>
		bool PrepareInterstitial();

		/// <summary>
		/// Prepare a banner ad
		/// </summary>
		/// <returns></returns>
		bool PrepareBanner();

		/// <summary>
		/// Prepare a reward video ad
		/// </summary>
		/// <returns></returns>
		bool PrepareRewardVideo();

		/// <summary>
		/// Show a prepared interstitial ad
		/// </summary>
		/// <param name="onShown">Called when shown</param>
		/// <param name="onClick">Called when user clicks the ad</param>
		/// <param name="onContinue">Called when user continues or closes the ad</param>
		/// <returns>True if ad is shown</returns>
		bool ShowInterstitial(Action onShown, Action onClick, Action onContinue);

		/// <summary>
		/// Show a prepared banner ad
		/// </summary>
		/// <param name="onShown">Called when shown</param>
		/// <param name="onClick">Called when user clicks the ad</param>
		/// <returns>True if ad is shown</returns>
		bool ShowBanner(Action onShown, Action onClick);
		
		/// <summary>
		/// Hide the currently loaded banner ad
		/// </summary>
		/// <returns>True if banner is hidden</returns>
		bool HideBanner();
		
		/// <summary>
		/// Show a prepared rewarded video ad
		/// </summary>
		/// <param name="onShown">Called when shown</param>
		/// <param name="onClick">Called when user clicks the ad</param>
		/// <param name="onContinue">Called when user continues or closes the ad. Only called if the end was reached and onComplete() was called first.</param>
		/// <param name="onComplete">Called when ad completes - and reward should be awarded</param>
		/// <returns>True if ad is shown</returns>
		bool ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete);

		/// <summary>
		/// An Ad error has occured while the an interstitial ad is in a non-final state (not READY or NOT_READY)
		/// </summary>
		void OnInterstitialError();

		/// <summary>
		/// An Ad error has occured while the reward video ad is in a non-final state (not READY or NOT_READY)
		/// </summary>
		void OnRewardVideoError();

		/// <summary>
		/// Creates the debug menu to use for the ad system, if any.
		/// </summary>
		/// <returns></returns>
		global::MirevexDebugMenu CreateDebugMenu();
	}
}
