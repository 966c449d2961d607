/*
 * Names three scheduling modes, from inexact to exact even while idle.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
	public enum NotificationExecuteMode
	{
		Inexact = 0,
		Exact = 1,
		ExactAndAllowWhileIdle = 2,
	}
}
