/// <summary>
/// Analytics: where a new creature came from on the board. Banked gifts save it as an int, so members keep their
/// order. NONE marks a placement that was never set (an error); NULL a creature that is not new and is not counted.
/// </summary>
public enum eEventPlacementNewNom
{
	NONE,
	NULL,
	AUTO,
	SHOP,
	QUICK_BUY,
	CHEST,
	DAILY_CHEST,
	TIMED_GIFT,
	NATURES_GIFT,
	SPINNER,
	SPEED,
	BUNDLE,
	TOURNAMENT,
}
