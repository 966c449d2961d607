/// <summary>
/// A feature of the game whose buttons GameFeaturePermissions lets the player use or not (the tutorial unlocks most of
/// them step by step). Saved by name.
/// </summary>
public enum eFeature
{
	SHOP_OPEN,
	SHOP_NOM_TAB,
	SHOP_PURCHASE,
	SHOP_CLOSE,
	SHOP_PREMIUM,
	SHOW_BUNDLE_OFFER,
	DAILY_PRESENT,
	FLOATING_CHEST,
	CUSTOMISATION,
	NURSERY,
	NATURE_GIFT_OPEN,
	AD_GIFTS,
	NATURE_GIFT_CLOSE,
	FREE_GIFTS,
	QUICK_PURCHASE,
	SHOP_UPGRADE_TAB,
	ACHIS,
	LEADERBOARDS,
	SPELLS,
	GOLD_FRUIT,
	FREE_GIFT_BOOST,
	PLAYER_LEVELING,
	SETTINGS,
	DELETE,
	NOM_SEND_TO_PLAY,
	OMNOM_EAT,
	OMNOM_POS,
	ADDS_INTERSITIALS,
}
