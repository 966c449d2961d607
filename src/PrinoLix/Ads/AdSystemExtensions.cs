/*
 * Adds per-type helpers to IAdSystem. The ready and showing helpers compare GetAdState for a fixed
 * EAdType against READY or SHOWING, and the network helpers forward to GetAdNetwork. AdFacade's
 * readiness, showing and network properties go through these.
 */
namespace PrinoLix.Ads {
public static class AdSystemExtensions {
	public static bool IsInterstitialReady(this IAdSystem adSystem) { return IsAdReady(adSystem, EAdType.INTERSTITIAL); }
	public static bool IsBannerReady(this IAdSystem adSystem) { return IsAdReady(adSystem, EAdType.BANNER); }
	public static bool IsRewardVideoReady(this IAdSystem adSystem) { return IsAdReady(adSystem, EAdType.REWARD_VIDEO); }

	public static bool IsInterstitialShowing(this IAdSystem adSystem) { return IsAdShowing(adSystem, EAdType.INTERSTITIAL); }
	public static bool IsBannerShowing(this IAdSystem adSystem) { return IsAdShowing(adSystem, EAdType.BANNER); }
	public static bool IsRewardVideoShowing(this IAdSystem adSystem) { return IsAdShowing(adSystem, EAdType.REWARD_VIDEO); }

	/// <summary>
	/// Return whatever GetAdNetwork gives, which may be null for a system that names no network.
	/// </summary>
	public static string GetInterstitialAdNetwork(this IAdSystem adSystem) { return adSystem.GetAdNetwork(EAdType.INTERSTITIAL); }
	public static string GetBannerAdNetwork(this IAdSystem adSystem) { return adSystem.GetAdNetwork(EAdType.BANNER); }
	public static string GetRewardVideoAdNetwork(this IAdSystem adSystem) { return adSystem.GetAdNetwork(EAdType.REWARD_VIDEO); }

	//================================================================================
	// Private

	private static bool IsAdReady(IAdSystem adSystem, EAdType adType) {
		return (adSystem.GetAdState(adType) == EAdState.READY);
	}

	private static bool IsAdShowing(IAdSystem adSystem, EAdType adType) {
		return (adSystem.GetAdState(adType) == EAdState.SHOWING);
	}
}
}
