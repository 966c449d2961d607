using UnityEngine;

/// <summary>
/// Friendly creature logic: walks to the brain's destination, faces nearby threats and pushes
/// weaker allies aside.
/// </summary>
[RequireComponent(typeof(ActorVisualNommie))]
[RequireComponent(typeof(ActorDataNommie))]
public class ActorLogicNommie : ActorLogicCharacter
{
	private const float DEBUG_SPHERE_RADIUS		=	0.25f;
	private const float DEBUG_ARROW_LENGTH		=	5.0f;
	private const float DIST_TO_LOOK_AT_THREAT	=	2.5f;

	private const string DEBUG_LOG_PREFIX		=	"ActorLogicNommie - ";

	// Keep this value slightly less than the value which dictates how far away characters can initially spawn,
	// else characters will enter this area and try to resolve the spawn immediately.
	private const float DIST_CHAR_AVOIDANCE_ENEMY	= 	1.5f;
	// Nommies should be pushed out of the way of monster quickly, so that a gap is created for them to get back in.
	private const float DIST_CHAR_AVOIDANCE_MONSTER	=	1f;
	private const float COS_SIMILAR_FORWARDS		=	0.866f;
	private const float SPEED_COLLISION_RESOLVE		=	1.5f;

	protected ActorDataNommie  _actorDataNommie;

	protected ActorVisualNommie _actorVisNommie;
	protected Quaternion _lookRotation;

	private bool _hasPlaySpawnAnim = false;

	/// <summary>
	/// Plain nommies cannot be targeted; ActorLogicMonster overrides this.
	/// </summary>
	public override bool _pIsTargetable
	{
		get
		{
			return false;
		}
	}

	public ActorDataNommie _pActorDataNommie
	{
		get
		{
			return _actorDataNommie;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_isMonster = true;

		_actorVisNommie = GetComponent<ActorVisualNommie>();
		_actorDataNommie = GetComponent<ActorDataNommie>();
	}

	protected override void Start()
	{
		base.Start();

		StopAllMovement();
	}

	protected override void Update()
	{
		if (_pShouldUpdateLogic == false)
		{
			return;
		}

		base.Update();

		// movment based
		UpdateMovement();
		UpdateOrientaton();
	}
	
	public override void InitialiseActor()
	{
		base.InitialiseActor();
	}

	protected virtual void UpdateMovement()
	{
		if (_pMovementSystem != null)
		{
			// While an animation drives the root, code movement and collision pushing are both
			// skipped.
			if (_pMovementSystem._pMoveControllingMovement)
			{
				// allow the anim to move us
				return;
			}
		}

		if (_pBrain == null)
		{
			return;
		}

		if (_pBrain._pIsAtCurrentDestination)
		{
			ResolveOurCharacterCollisions();
			return;
		}

		float dist = _pActorDataCharacter._pSpeedMax;

		Vector3 curPos = _pPosition;
		// MoveTowards stops exactly at the destination, with no overshoot on large frame times.
		curPos = Vector3.MoveTowards(curPos, _pBrain._pDestinationPos, (dist * Time.deltaTime));
		_pPosition = curPos;

		ResolveOurCharacterCollisions();
	}

	protected virtual void UpdateOrientaton()
	{
		if (_pMovementSystem != null)
		{
			if (_pMovementSystem._pMoveControllingOrientation)
			{
				// allow the anim to turn us
				return;
			}
		}

		if (_pBrain == null)
		{
			return;
		}

		// if brain want to manage its own rotate do not let it override that
		if (_pBrain._pBehaveControllingOrientation)
		{
			return;
		}

		// A target within 2.5 units takes priority over facing the destination.
		if (_pBrain._pHasTargetValid && _pBrain._pTargetInfo._distToTarget <= DIST_TO_LOOK_AT_THREAT)
		{
			// face towards the target we are engaged with
			if (_pBrain._pTargetInfo._dirToTargetFlat != Vector3.zero)
			{
				_lookRotation.SetLookRotation(_pBrain._pTargetInfo._dirToTargetFlat, Vector3.up);
				Quaternion currentRotation = _pRotation;
				_pRotation = Quaternion.RotateTowards(currentRotation, _lookRotation, _pActorDataCharacter._pAngVelDeg * Time.deltaTime);
			}
		}
		else if (_pBrain._pIsAtCurrentDestination == false)
		{
			// face towards our destination
			_dummyVec1 = _pBrain._pDestinationPos - _pPosition;

			if (_dummyVec1 != Vector3.zero)
			{
				_lookRotation.SetLookRotation(_dummyVec1.normalized, Vector3.up);
				Quaternion currentRotation = _pRotation;
				_pRotation = Quaternion.RotateTowards(currentRotation, _lookRotation, _pActorDataCharacter._pAngVelDeg * Time.deltaTime);
			}
		}
	}
	
	/// <summary>
	/// Pushes the other character, not this one; only allies of lower level, or equal level with a
	/// lower id, are pushed, so of any pair only one side pushes.
	/// </summary>
	protected virtual void ResolveOurCharacterCollisions()
	{
		if (_pIsDead)
		{
			// Dead stuff doesnt collide.
			return;
		}

		for (int i = 0; i < ActorDataCharacter._pListCharacters.Count; i++)
		{
			if (ActorDataCharacter._pListCharacters[i] == null)
			{
				continue;
			}

			ActorLogicCharacter theirActor = ActorDataCharacter._pListCharacters[i];

			if (theirActor._pIsDead)
			{
				// Dead stuff doesnt collide.
				continue;
			}

			// Despite the name this is compared against plain distance, not squared distance.
			float		safeDistSqr = DIST_CHAR_AVOIDANCE_ENEMY;
			bool		resolveCollision = false;

			// Enemies are never pushed; the enemy distance is set but not used.
			if (theirActor._pIsEnemy)
			{
				resolveCollision = false;
			}
			else
			{
				safeDistSqr = DIST_CHAR_AVOIDANCE_MONSTER;

				// Any non-enemy is cast to ActorLogicMonster, as is this actor, so every friendly
				// character in the list must be a monster or the cast throws.
				ActorLogicMonster theirActorMonster = (ActorLogicMonster)theirActor;
				ActorLogicMonster ourActorMonster = (ActorLogicMonster)this;

				int theirLevel = theirActorMonster._pActorDataMonster._pLevel;
				int ourLevel = ourActorMonster._pActorDataMonster._pLevel;

				if (theirLevel < ourLevel)
				{
					// Evaluate enemies with lower levels first, so that they'll
					// be pushed aside rather than higher level ones.
					resolveCollision = true;
				}
				else if ((theirLevel == ourLevel) && (theirActorMonster._pIdActor < _pIdActor))
				{
					// Use the ID as a tie break for deciding the evaluation
					// precendence of ourselves and the other enemy.
					resolveCollision = true;
				}
				else
				{
					resolveCollision = false;
				}
			}

			if (resolveCollision == false)
			{
				continue;
			}

			Vector3 dirToAvoid = theirActor._pPosition - _pPosition;
			if (dirToAvoid.magnitude >= safeDistSqr)
			{
				continue;
			}
			// When facings differ by more than about 30 degrees, the other's forward is added so
			// it is pushed partly along its own heading.
			if (Vector3.Dot(_pForward, theirActor._pForward) <= COS_SIMILAR_FORWARDS
				&& Vector3.Dot(dirToAvoid, -theirActor._pForward) <= COS_SIMILAR_FORWARDS)
			{
				dirToAvoid += theirActor._pForward;
			}

			dirToAvoid.y = 0.0f;
			dirToAvoid.Normalize();

			// Fixed speed of 1.5 units per second in the flat direction away from this actor.
			theirActor._pPosition += dirToAvoid * (SPEED_COLLISION_RESOLVE * Time.deltaTime);
		}
	}
}
