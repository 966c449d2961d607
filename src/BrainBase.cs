using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character's brain: one stack of behaviours per slot (eBType), the top one running; the move
/// order its actor walks to on the ground plane; and the target it is engaged with. Updated by its
/// actor each frame.
/// </summary>
public class BrainBase
{
	private const string DEBUG_LOG_PREFIX = "BrainBase - ";

	/// <summary>
	/// Flat distance at which a move order counts as reached.
	/// </summary>
	public const float DIST_ARRIVED = 0.1f;

	/// <summary>
	/// What the brain knows of its current target.
	/// </summary>
	public class TargetInfo
	{
		public ActorLogicCharacter _target;
		public float _distToTarget = float.MaxValue;
		public Vector3 _dirToTargetFlat;
	}

	private readonly ActorLogicCharacter _ownerActor;
	private readonly List<BehaveBase>[] _behaviours = new List<BehaveBase>[(int)eBType.NUM_TYPES];
	private readonly TargetInfo _targetInfo = new TargetInfo();

	private Vector3 _destinationPos;
	private int _movePriority;
	private bool _started;

	public BrainBase(ActorLogicCharacter owner)
	{
		_ownerActor = owner;

		for (int i = 0; i < _behaviours.Length; i++)
		{
			_behaviours[i] = new List<BehaveBase>();
		}

		_destinationPos = owner != null ? owner._pPosition : Vector3.zero;
	}

	/// <summary>
	/// The brain that suits the kind of character.
	/// </summary>
	public static BrainBase CreateFor(ActorLogicCharacter owner)
	{
		if (owner is ActorLogicOmNom)
		{
			return new BrainOmNom(owner);
		}
		if (owner is ActorLogicNomball)
		{
			return new BrainNomball(owner);
		}
		if (owner is ActorLogicMonster)
		{
			return new BrainMonster(owner);
		}
		return new BrainBase(owner);
	}

	public ActorLogicCharacter _pOwnerActor
	{
		get { return _ownerActor; }
	}

	public Vector3 _pDestinationPos
	{
		get { return _destinationPos; }
	}

	public bool _pIsAtCurrentDestination
	{
		get
		{
			if (_ownerActor == null)
			{
				return true;
			}

			Vector3 diff = _destinationPos - _ownerActor._pPosition;
			diff.y = 0.0f;
			return diff.magnitude <= DIST_ARRIVED;
		}
	}

	/// <summary>
	/// True while a running behaviour turns the actor itself.
	/// </summary>
	public bool _pBehaveControllingOrientation
	{
		get
		{
			for (int i = 0; i < _behaviours.Length; i++)
			{
				BehaveBase behave = GetCurrentBehaviour((eBType)i);
				if (behave != null && behave._pBehaviourControllingOrientation)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool _pHasTargetValid
	{
		get { return _targetInfo._target != null && _targetInfo._target._pIsAlive; }
	}

	public TargetInfo _pTargetInfo
	{
		get { return _targetInfo; }
	}

	#region Movement

	/// <summary>
	/// Sends the actor to the position, on the ground plane. The priority is kept with the order.
	/// </summary>
	public void IssueMoveOrder(Vector3 destination, int priority)
	{
		destination.y = _ownerActor != null ? _ownerActor._pPosition.y : 0.0f;
		_destinationPos = destination;
		_movePriority = priority;
	}

	/// <summary>
	/// The actor stops where it is; with clearTarget it also lets go of its target.
	/// </summary>
	public void StopAllMovement(bool clearTarget)
	{
		if (_ownerActor != null)
		{
			_destinationPos = _ownerActor._pPosition;
		}
		_movePriority = 0;

		if (clearTarget)
		{
			SetTarget(null);
		}
	}

	#endregion

	#region Behaviours

	/// <summary>
	/// Starts the behaviour in its slot. The one running there is paused underneath it (and resumes
	/// when the new one finishes), or shut down when replaceCurrent is set. Returns null for an id
	/// this brain has no behaviour for.
	/// </summary>
	public BehaveBase PushBehaviour(int behaviourId, eBType type, bool replaceCurrent = false)
	{
		BehaveBase behave = CreateBehaviour(behaviourId);
		if (behave == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no behaviour " + behaviourId + " for " + GetType().Name);
			return null;
		}

		List<BehaveBase> stack = _behaviours[(int)type];
		BehaveBase current = GetCurrentBehaviour(type);
		if (current != null)
		{
			if (replaceCurrent)
			{
				stack.Remove(current);
				current.Shutdown();
			}
			else
			{
				current.Pause();
			}
		}

		stack.Add(behave);
		behave.AttachToBrain(this);
		behave.InitialiseData(null);

		return behave;
	}

	public BehaveBase GetCurrentBehaviour(eBType type)
	{
		List<BehaveBase> stack = _behaviours[(int)type];
		return stack.Count > 0 ? stack[stack.Count - 1] : null;
	}

	/// <summary>
	/// The id of the behaviour running in the slot, 0 when none.
	/// </summary>
	public int GetCurrentBehaviourIdFromType(eBType type)
	{
		BehaveBase behave = GetCurrentBehaviour(type);
		return behave != null ? behave._pBehaviourType : 0;
	}

	public void ShutdownAllBehaviours()
	{
		for (int i = 0; i < _behaviours.Length; i++)
		{
			List<BehaveBase> stack = _behaviours[i];
			for (int b = stack.Count - 1; b >= 0; b--)
			{
				BehaveBase behave = stack[b];
				stack.RemoveAt(b);
				behave.Shutdown();
			}
		}
	}

	/// <summary>
	/// Back to a fresh brain for an actor put (back) in play.
	/// </summary>
	public void Reset()
	{
		ShutdownAllBehaviours();
		StopAllMovement(true);
		_started = false;
	}

	/// <summary>
	/// The behaviour of that id, for brains that have one.
	/// </summary>
	protected virtual BehaveBase CreateBehaviour(int behaviourId)
	{
		return null;
	}

	#endregion

	#region Updates

	public void Update()
	{
		if (_ownerActor == null)
		{
			return;
		}

		if (_started == false)
		{
			_started = true;
			OnStart();
		}

		UpdateTarget();
		UpdateBrain();

		for (int i = 0; i < _behaviours.Length; i++)
		{
			BehaveBase behave = GetCurrentBehaviour((eBType)i);
			if (behave == null)
			{
				continue;
			}

			behave.UpdateBehaviour();

			if (behave._pIsFinished)
			{
				PopFinished((eBType)i);
			}
		}
	}

	public void FixedUpdate()
	{
		for (int i = 0; i < _behaviours.Length; i++)
		{
			BehaveBase behave = GetCurrentBehaviour((eBType)i);
			if (behave != null)
			{
				behave.FixedUpdateBehaviour();
			}
		}
	}

	public void LateUpdate()
	{
		for (int i = 0; i < _behaviours.Length; i++)
		{
			BehaveBase behave = GetCurrentBehaviour((eBType)i);
			if (behave != null)
			{
				behave.LateUpdateBehaviour();
				if (behave._pIsFinished)
				{
					PopFinished((eBType)i);
				}
			}
		}
	}

	/// <summary>
	/// Shuts down finished behaviours at the top of the slot; the one under them resumes.
	/// </summary>
	private void PopFinished(eBType type)
	{
		List<BehaveBase> stack = _behaviours[(int)type];
		BehaveBase top = GetCurrentBehaviour(type);
		while (top != null && top._pIsFinished)
		{
			stack.Remove(top);
			top.Shutdown();
			top = GetCurrentBehaviour(type);
			if (top != null)
			{
				top.UnPause();
			}
		}
	}

	/// <summary>
	/// Runs on the first update after the actor is put in play: initial behaviours are pushed
	/// here, once the actor is fully awake.
	/// </summary>
	protected virtual void OnStart()
	{
	}

	/// <summary>
	/// The brain's own decisions each frame, before the behaviours run.
	/// </summary>
	protected virtual void UpdateBrain()
	{
	}

	/// <summary>
	/// Keeps the target information up to date; brains that hunt pick their target here.
	/// </summary>
	protected virtual void UpdateTarget()
	{
		RefreshTargetInfo();
	}

	protected void SetTarget(ActorLogicCharacter target)
	{
		_targetInfo._target = target;
		RefreshTargetInfo();
	}

	private void RefreshTargetInfo()
	{
		ActorLogicCharacter target = _targetInfo._target;
		if (target == null || target._pIsAlive == false || _ownerActor == null)
		{
			_targetInfo._target = null;
			_targetInfo._distToTarget = float.MaxValue;
			_targetInfo._dirToTargetFlat = Vector3.zero;
			return;
		}

		Vector3 diff = target._pPosition - _ownerActor._pPosition;
		diff.y = 0.0f;
		_targetInfo._distToTarget = diff.magnitude;
		_targetInfo._dirToTargetFlat = diff.normalized;
	}

	#endregion
}
