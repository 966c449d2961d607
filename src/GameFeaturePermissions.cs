using System;
using UnityEngine;

/// <summary>
/// Which features (eFeature) the player may use; every gated button asks CheckPermission. The tutorial steps grant the
/// features they introduce (and close some for a while), the player level that gives the free nommie box grants the
/// ad gifts (open from the start when the player-level feature is off); everything else is open from the start. A
/// change is kept in the player prefs at once and written to disk by SavePermissions (or by the next prefs save), so it
/// outlasts a restart.
/// </summary>
public static class GameFeaturePermissions
{
	private const string SAVE_KEY_PREFIX = "GFP_";

	/// <summary>
	/// Closed for a new player until a tutorial step (or, for AD_GIFTS, a player level, if that feature is on) grants them.
	/// </summary>
	private static readonly eFeature[] CLOSED_AT_START =
	{
		eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_PURCHASE, eFeature.SHOP_CLOSE, eFeature.SHOP_PREMIUM,
		eFeature.SHOW_BUNDLE_OFFER, eFeature.DAILY_PRESENT, eFeature.FLOATING_CHEST, eFeature.CUSTOMISATION,
		eFeature.NURSERY, eFeature.NATURE_GIFT_OPEN, eFeature.AD_GIFTS,
	};

	public static bool CheckPermission(eFeature feature)
	{
		int openAtStart = Array.IndexOf(CLOSED_AT_START, feature) < 0 ? 1 : 0;
		if (feature == eFeature.AD_GIFTS && GameData._pInstance != null && !GameData._pInstance._pUsePlayerLevelFeature)
		{
			openAtStart = 1;
		}
		return PlayerPrefs.GetInt(SAVE_KEY_PREFIX + feature, openAtStart) == 1;
	}

	public static void SetPermission(eFeature feature, bool allowed)
	{
		PlayerPrefs.SetInt(SAVE_KEY_PREFIX + feature, allowed ? 1 : 0);
	}

	public static void SavePermissions()
	{
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Back to the defaults of a new player (the tutorial's reset).
	/// </summary>
	public static void ResetPermissions()
	{
		foreach (eFeature feature in EnumUtils.CreateValueArray<eFeature>())
		{
			PlayerPrefs.DeleteKey(SAVE_KEY_PREFIX + feature);
		}
		SavePermissions();
	}
}
