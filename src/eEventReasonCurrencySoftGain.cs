/// <summary>
/// Analytics: why coins or dust were gained.
/// </summary>
public enum eEventReasonCurrencySoftGain
{
	GAMEPLAY,
	PURCHASE,
	SHOP_INSTANT_GOLD,
	ACHIEVEMENT,
	DAILY_MISSION,
	DAILY_REWARD,
	FLOATING_CHEST,
	NATURES_GIFT,
	TIME_IN_NURSERY,
	TOURNAMENT,
	FTUE_REQUIREMENT,
}
