/// <summary>
/// The forest's look, one per set of ten levels, in this order and then round again.
/// </summary>
public enum eEnviroTheme
{
	FOREST = 0,
	MEADOW,
	SWAMP,
	AUTUMN,
	WINTER,

	NUM_THEMES,
}
