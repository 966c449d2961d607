/// <summary>
/// Behaviour ids of a nomball's brain. They start at 100, clear of 0, which a brain reports for an
/// empty slot.
/// </summary>
public enum eNomballBehaviourType
{
	NONE = 0,

	ROOT_NOM_BALL = 100,
	MOVE_RANDOM,
	MOVE_WITNESS,
	MOVE_EVOLVING,
	MOVE_PARADE,
}
