/// <summary>
/// Analytics: what gems were spent on (the "reason" of CURRENCY_HARD_SPENT, lower-cased). DEVELOPMENT_RESET is the
/// debug menu clearing the balance, left out of the spend counts.
/// </summary>
public enum eEventReasonCurrencyHardSpend
{
	NOMMIES,
	UPGRADES,
	SPELLS,
	OPENING_CHEST,
	AD_PRESENT,
	DAILY_REWARD,
	DOUBLE_REWARD_TIMER,
	SPEED_MULTIPLIER,
	OFFLINE_EARNINGS,
	EGG_HATCH_SPEEDUP,
	NOMBALL_EVOLVE_SPEEDUP,
	HATCHERY_NEST_PURCHASE,
	SHOP_INSTANT_GOLD,
	GOLDBUNDLE_SMALL,
	GOLDBUNDLE_MEDIUM,
	GOLDBUNDLE_LARGE,
	DEVELOPMENT_RESET,
}
