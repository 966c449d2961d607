using UnityEngine;

/// <summary>
/// The tutorial of the reward popups' video button: the first time a popup offers a video at a given place, the
/// video is free (the popup points a hand at the button and gives the reward without an ad). Pressing it completes
/// that place's tutorial for good (kept in the player prefs); closing the popup instead leaves it for next time.
/// </summary>
public class FtueWatchAds : MirevexMonoSingleton<FtueWatchAds>
{
	public enum eVideoAdLocation
	{
		TREASURE_CHEST,
		AD_PRESENT,
		DAILY_REWARDS,
		FAST_GIFTS,
		NATURES_GIFT,
		OFFLINE_EARNINGS,
		SPEED_BOOST,
		UPGRADE_NOMMIE,
	}

	private const string LOG_TAG = "[FtueWatchAds] ";
	private const string SAVE_KEY_DONE_PREFIX = "FWA_";

	public bool ShouldShowFtueForVideoAd(eVideoAdLocation location)
	{
		return PlayerPrefs.GetInt(SAVE_KEY_DONE_PREFIX + location, 0) == 0;
	}

	public void OnFtueForVideoAdComplete(eVideoAdLocation location)
	{
		Debug.Log(LOG_TAG + "Free video used at " + location);
		PlayerPrefs.SetInt(SAVE_KEY_DONE_PREFIX + location, 1);
		PlayerPrefs.Save();
	}
}
