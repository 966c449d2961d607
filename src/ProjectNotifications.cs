using System;
using System.Globalization;
using UnityEngine;
using PrinoLix;

/// <summary>
/// The game's local notifications: each type is scheduled at most once (a new schedule replaces the old one), with
/// its time and localised text kept in the player prefs as the phone's notification centre would keep them. This
/// machine has no notification centre, so nothing is delivered and the game is never launched from one.
/// </summary>
public static class ProjectNotifications
{
	public enum eNotificationType
	{
		EGG_READY_TO_HATCH,
		TIMED_CHEST_READY,
	}

	private const string LOG_TAG = "[ProjectNotifications] ";
	private const string SAVE_KEY_SCHEDULE_PREFIX = "PN_";
	private const string SAVE_KEY_PERMISSION_ASKED = "PN_ASKED";
	private const string TEXT_KEY_PREFIX = "NOTIFICATION_";

	/// <summary>
	/// Asks the player once for permission to show notifications; later calls do nothing.
	/// </summary>
	public static void CheckRequestNotificationPermission()
	{
		if (PlayerPrefs.GetInt(SAVE_KEY_PERMISSION_ASKED, 0) == 1)
		{
			return;
		}
		PlayerPrefs.SetInt(SAVE_KEY_PERMISSION_ASKED, 1);
		PlayerPrefs.Save();
		Debug.Log(LOG_TAG + "Notification permission requested, allowed: " + LocalPushNotificationFacade._pInstance._pAreLocalNotificationsEnabled);
	}

	public static void ScheduleLocalPushNotification(eNotificationType type, int hoursFromNow)
	{
		ScheduleLocalPushNotification(type, TimeSpan.FromHours(hoursFromNow));
	}

	public static void ScheduleLocalPushNotification(eNotificationType type, TimeSpan delay)
	{
		if (!LocalPushNotificationFacade._pInstance._pAreLocalNotificationsEnabled)
		{
			return;
		}

		string time = (InternetTime._pFallbackNow + delay).ToString("o", CultureInfo.InvariantCulture);
		string text = LocalisationFacade.Instance.GetString(TEXT_KEY_PREFIX + type);
		PlayerPrefs.SetString(SAVE_KEY_SCHEDULE_PREFIX + type, time + "|" + text);
		Debug.Log(LOG_TAG + "Scheduled " + type + " at " + time + ": " + text);
	}

	/// <summary>
	/// notificationId is the type of the notification the player tapped to start the game.
	/// </summary>
	public static bool WasLaunchedViaNotification(out string notificationId)
	{
		notificationId = null;
		return false;
	}
}
