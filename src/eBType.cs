/// <summary>
/// The slots of a brain: one behaviour runs at the top of each slot's stack.
/// </summary>
public enum eBType
{
	/// <summary>
	/// The character's own decision-making (which move to run).
	/// </summary>
	ROOT = 0,
	MOVE,
	ACTION,

	NUM_TYPES,
}
