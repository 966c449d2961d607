/// <summary>
/// Analytics: what a new creature cost the player. Banked gifts save it as an int, so members keep their order.
/// NONE marks a reason that was never set (an error); NULL a creature that is not new and is not counted.
/// </summary>
public enum eEventReasonNomCreate
{
	NONE,
	NULL,
	FREE,
	SOFT_CURRENCY,
	HARD_CURRENCY,
	ADS,
	NO_AD,
	IAP,
}
