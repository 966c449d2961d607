/// <summary>
/// Analytics: what coins or dust were spent on. DEVELOPMENT_RESET is the debug menu clearing a balance.
/// </summary>
public enum eEventReasonCurrencySoftSpend
{
	NOMMIES,
	UPGRADES,
	EGG_CREATE,
	DEVELOPMENT_RESET,
}
