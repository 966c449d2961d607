/// <summary>
/// The fruits (and boss) in play.
/// </summary>
public class SquadEnemy : SquadBase<ActorLogicEnemy>
{
}
