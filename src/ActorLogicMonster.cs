/*
 * Monster logic that reuses the nommie movement and collision code and reports itself as
 * targetable. It stops all movement at start. On initialisation it joins the monster squad, or
 * returns itself when the squad rejects it.
 */
using UnityEngine;

[RequireComponent(typeof(ActorVisualMonster))]
[RequireComponent(typeof(ActorDataMonster))]
public class ActorLogicMonster : ActorLogicNommie
{
	private const float DEBUG_SPHERE_RADIUS		=	0.25f;
	private const float DEBUG_ARROW_LENGTH		=	5.0f;

	private const string DEBUG_LOG_PREFIX		=	"ActorLogicMonster - ";

	protected ActorDataMonster  _actorDataMonster;

	protected ActorVisualMonster _actorVisMonster;

	private bool _hasPlaySpawnAnim = false;

	/// <summary>
	/// Overrides the nommie default of false.
	/// </summary>
	public override bool _pIsTargetable
	{
		get
		{
			// Allow NPC to target this monster.
			return true;
		}
	}

	public ActorDataMonster _pActorDataMonster
	{
		get
		{
			return _actorDataMonster;
		}
	}

	/// <summary>
	/// Returns 0 when the data component is missing.
	/// </summary>
	public int _pLevelMonster
	{
		get
		{
			if (_actorDataMonster == null)
			{
				return 0;
			}

			return _actorDataMonster._pLevel;
		}
	}

	public bool _pHasPlaySpawnAnim
	{
		get
		{
			return _hasPlaySpawnAnim;
		}

		set
		{
			_hasPlaySpawnAnim = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_actorVisMonster = GetComponent<ActorVisualMonster>();
		_actorDataMonster = GetComponent<ActorDataMonster>();
	}

	protected override void Start()
	{
		base.Start();

		StopAllMovement();
	}

	/// <summary>
	/// base.Update repeats this check before running movement and orientation.
	/// </summary>
	protected override void Update()
	{
		if (_pShouldUpdateLogic == false)
		{
			return;
		}

		base.Update();
	}
	
	/// <summary>
	/// Squad membership is checked after base initialisation. A rejected monster is handed back via
	/// ReturnActor rather than kept active outside a squad.
	/// </summary>
	public override void InitialiseActor()
	{
		base.InitialiseActor();

		// pass this actor to their squad
		if (SquadController._pSquadMonster != null && SquadController._pSquadMonster.CanMemberBeAddedToThisSquad(this))
		{
			SquadController._pSquadMonster.AddMember(this);
		}
		else
		{
			Debug.LogWarning("ActorLogicMonster - Monster has been created but cant be added to the squad, deleting now, check for squad availablity and actor type before spawning");

			ReturnActor();
		}
	}
}
