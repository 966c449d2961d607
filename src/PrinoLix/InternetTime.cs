using System;

namespace PrinoLix
{
	/// <summary>
	/// The game's clock. There is no time server to ask, so both values fall back to the device clock.
	/// </summary>
	public static class InternetTime
	{
		public static DateTime _pFallbackNow { get { return DateTime.Now; } }

		public static DateTime _pFallbackToday { get { return DateTime.Today; } }
	}
}
