/// <summary>
/// Analytics: why gems were gained (the "reason" of CURRENCY_HARD_GAINED, lower-cased).
/// </summary>
public enum eEventReasonCurrencyHardGain
{
	PURCHASE,
	REWARD,
	ACHIEVEMENT,
	DAILY_MISSION,
	DAILY_REWARD,
	FLOATING_CHEST,
	LEVEL_UP_REWARD,
	SUBSCRIPTION,
	TOURNAMENT,
}
