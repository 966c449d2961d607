/*
 * Holds only the AppIcon and TrayIcon values, with the same numbers 20 and 21 as the full icon
 * enum.
 */
using UnityEngine;

using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;

#pragma warning disable 0618
namespace Dummy.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		AppIcon = 20,
		TrayIcon = 21,
	}
}
#pragma warning restore 0618
