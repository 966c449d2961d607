/*
 * Importance levels from None (0) to Max (5), with Unspecified at -1000.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
	public enum NotificationImportance
	{
		Unspecified = -1000,
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}
}
