/// <summary>
/// The creatures (and the hero) in play.
/// </summary>
public class SquadMonster : SquadBase<ActorLogicMonster>
{
}
