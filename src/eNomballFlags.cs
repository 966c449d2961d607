/// <summary>
/// State bits of a nomball; single bits, so several can be held at once.
/// </summary>
[System.Flags]
public enum eNomballFlags
{
	IS_BALL			= 1<<0,
	IS_ARRIVING		= 1<<1,
	IS_EVOLVING		= 1<<2,
	IS_WITNESSING	= 1<<3,
}
