using UnityEngine;
using DorreVo;

/// <summary>
/// Base of every actor's logic: its id, its in-use and alive flags, its place on the ground plane
/// and, for characters, its brain. Actors are made by ActorDataBase.CreateActor and leave play
/// through ReturnActor.
/// </summary>
public class ActorLogicBase : MonoBehaviour
{
	private static int _nextIdActor = 0;

	private int _idActor;
	private eFlagsActorBase _flagsActor;

	protected BrainBase _brain;

	public int _pIdActor
	{
		get { return _idActor; }
	}

	public BrainBase _pBrain
	{
		get { return _brain; }
	}

	/// <summary>
	/// In play: created and not yet returned.
	/// </summary>
	public bool _pIsInUse
	{
		get { return CheckFlag(eFlagsActorBase.IN_USE); }
	}

	/// <summary>
	/// In play and not dead; a returned or killed actor is not alive.
	/// </summary>
	public bool _pIsAlive
	{
		get { return CheckFlag(eFlagsActorBase.IN_USE) && CheckFlag(eFlagsActorBase.IS_ALIVE); }
	}

	public bool _pIsDead
	{
		get { return _pIsAlive == false; }
	}

	public Vector3 _pPosition
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Quaternion _pRotation
	{
		get { return transform.rotation; }
		set { transform.rotation = value; }
	}

	public Vector3 _pForward
	{
		get { return transform.forward; }
	}

	protected virtual void Awake()
	{
		_idActor = ++_nextIdActor;
		SetFlag(eFlagsActorBase.IN_USE, true);
		SetFlag(eFlagsActorBase.IS_ALIVE, true);
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Puts the actor in play; a reused actor gets a new id, since it is a new actor.
	/// </summary>
	public virtual void InitialiseActor()
	{
		if (_pIsInUse == false)
		{
			_idActor = ++_nextIdActor;
		}

		SetFlag(eFlagsActorBase.IN_USE, true);
		SetFlag(eFlagsActorBase.IS_ALIVE, true);

		if (_brain != null)
		{
			_brain.Reset();
		}
	}

	/// <summary>
	/// Takes the actor out of play (back to its prefab's pool).
	/// </summary>
	public virtual void ReturnActor()
	{
		if (_pIsInUse == false)
		{
			return;
		}

		if (_brain != null)
		{
			_brain.ShutdownAllBehaviours();
		}

		SetFlag(eFlagsActorBase.IS_ALIVE, false);
		SetFlag(eFlagsActorBase.IN_USE, false);

		CancelInvoke();

		ActorDataBase.ReturnActor(this);
	}

	/// <summary>
	/// Marks the actor dead; it stays in use until it is returned.
	/// </summary>
	protected void MarkDead()
	{
		SetFlag(eFlagsActorBase.IS_ALIVE, false);
	}

	protected bool CheckFlag(eFlagsActorBase flag)
	{
		return (_flagsActor & flag) != 0;
	}

	protected void SetFlag(eFlagsActorBase flag, bool set)
	{
		_flagsActor = set ? (_flagsActor | flag) : (_flagsActor & ~flag);
	}
}
