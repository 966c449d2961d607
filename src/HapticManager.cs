using UnityEngine;

/// <summary>
/// Plays the device's haptic feedback by type, unless the player turned vibration off in the settings (kept in the
/// player prefs). This machine has no vibration motor, so the last request is remembered instead of played.
/// </summary>
public static class HapticManager
{
	private const string SAVE_KEY_ACTIVE = "HM_ACT";

	public static bool IsActive
	{
		get { return PlayerPrefs.GetInt(SAVE_KEY_ACTIVE, 1) == 1; }
	}

	/// <summary>
	/// The last haptic played (null before the first, and requests made while vibration is off are not played).
	/// </summary>
	public static eHapticType? _pLastHaptic { get; private set; }

	public static void DoHaptic(eHapticType type)
	{
		if (!IsActive)
		{
			return;
		}
		_pLastHaptic = type;
	}

	public static void ToggleVibrate()
	{
		PlayerPrefs.SetInt(SAVE_KEY_ACTIVE, IsActive ? 0 : 1);
		PlayerPrefs.Save();
	}
}
