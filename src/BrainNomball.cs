/// <summary>
/// A nomball's brain: its root behaviour (BehaveRootNomball) picks the move to run, wandering,
/// witnessing another's evolution, or evolving itself.
/// </summary>
public class BrainNomball : BrainBase
{
	public BrainNomball(ActorLogicCharacter owner) : base(owner)
	{
	}

	protected override BehaveBase CreateBehaviour(int behaviourId)
	{
		switch (behaviourId)
		{
			case (int)eNomballBehaviourType.ROOT_NOM_BALL:	return new BehaveRootNomball();
			case (int)eNomballBehaviourType.MOVE_RANDOM:	return new BehaveMoveNomballWanderAimless();
			case (int)eNomballBehaviourType.MOVE_WITNESS:	return new BehaveMoveNomballWitness();
			case (int)eNomballBehaviourType.MOVE_EVOLVING:	return new BehaveMoveNomballEvolve();
		}
		return null;
	}

	protected override void OnStart()
	{
		PushBehaviour((int)eNomballBehaviourType.ROOT_NOM_BALL, eBType.ROOT, true);
	}
}
