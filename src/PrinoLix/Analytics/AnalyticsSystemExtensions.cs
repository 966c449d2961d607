/*
 * Maps a system's _pWantActiveLevel to the facade's three checks. Active and initialise are true
 * for INITIALISE or SEND_EVENTS, send events only for SEND_EVENTS, and all three are false for a
 * null system.
 */
namespace PrinoLix.Analytics
{
	public static class AnalyticsSystemExtensions
	{
		public static bool WantActive(this IAnalyticsSystem system)
		{
			return system != null
				&& (system._pWantActiveLevel == AnalyticsFacade.ESystemActiveLevel.INITIALISE
					|| system._pWantActiveLevel == AnalyticsFacade.ESystemActiveLevel.SEND_EVENTS);
		}
		
		public static bool WantInitialise(this IAnalyticsSystem system)
		{
			return system != null && system.WantActive();
		}
		
		public static bool WantSendEvents(this IAnalyticsSystem system)
		{
			return system != null && system._pWantActiveLevel == AnalyticsFacade.ESystemActiveLevel.SEND_EVENTS;
		}
	}
}
