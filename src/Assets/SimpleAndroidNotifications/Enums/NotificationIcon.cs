/*
 * Lists notification icon choices by number, from Bell at 0 to TrayIcon at 21.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
	public enum NotificationIcon
	{
		Bell = 0,
		Biohazard = 1,
		Clock = 2,
		Cloud = 3,
		Coin = 4,
		Crown = 5,
		Diamond = 6,
		Dollar = 7,
		Event = 8,
		Gear = 9,
		Heart = 10,
		Message = 11,
		Power = 12,
		Return = 13,
		Save = 14,
		Search = 15,
		Skull = 16,
		Star = 17,
		Sync = 18,
		Wrench = 19,
		/// <summary>
		/// The last two values are numbered 20 and 21.
		/// </summary>
		AppIcon = 20,
		TrayIcon = 21,
	}
}
