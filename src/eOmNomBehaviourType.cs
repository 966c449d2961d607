/// <summary>
/// Behaviour ids of the hero's brain. They start at 200, clear of the nomball ids and of 0, which
/// a brain reports for an empty slot.
/// </summary>
public enum eOmNomBehaviourType
{
	NONE = 0,

	MOVE_AUTO_FRUIT = 200,
	MOVE_REMIND,
	CAST_SPELL,
	SPECIAL_INTERACT,
}
