using UnityEngine;

/// <summary>
/// Logic of a character that walks the ground plane: it owns the brain (made in Awake, run each
/// frame), reaches its data and visual parts and the movement system that plays its moves, and
/// takes damage.
/// </summary>
public class ActorLogicCharacter : ActorLogicBase
{
	/// <summary>
	/// Height above the feet of the point others aim at.
	/// </summary>
	private const float TARGET_HEIGHT = 0.5f;

	/// <summary>
	/// Speed factor while the character is out of the camera's view, so it gets back quickly.
	/// </summary>
	private const float SPEED_MULTIPLIER_OFF_SCREEN = 2.0f;

	/// <summary>
	/// Scratch vector for subclasses' per-frame maths.
	/// </summary>
	protected Vector3 _dummyVec1;

	/// <summary>
	/// Scratch look rotation for subclasses' turning.
	/// </summary>
	protected Quaternion _scratchLookRotation = Quaternion.identity;

	/// <summary>
	/// Set by creature subclasses (they are monsters, not enemies).
	/// </summary>
	protected bool _isMonster;

	protected ActorDataCharacter _actorDataCharacter;
	protected ActorVisualCharacter _actorVisualCharacter;

	public ActorDataCharacter _pActorDataCharacter
	{
		get { return _actorDataCharacter; }
	}

	public ActorVisualCharacter _pActorVisualCharacter
	{
		get { return _actorVisualCharacter; }
	}

	public MovementSystemBase _pMovementSystem
	{
		get { return _actorVisualCharacter != null ? _actorVisualCharacter._pMovementSystem : null; }
	}

	public virtual bool _pIsEnemy
	{
		get { return false; }
	}

	/// <summary>
	/// Whether other characters may pick this one as a target.
	/// </summary>
	public virtual bool _pIsTargetable
	{
		get { return _pIsAlive; }
	}

	/// <summary>
	/// The logic runs only while the character is in play and alive.
	/// </summary>
	public bool _pShouldUpdateLogic
	{
		get { return _pIsAlive && gameObject.activeInHierarchy; }
	}

	public Vector3 _pTargetPos
	{
		get { return _pPosition + Vector3.up * TARGET_HEIGHT; }
	}

	public bool _pIsInCameraViewPart
	{
		get { return _actorVisualCharacter == null || _actorVisualCharacter._pIsInCameraViewPart; }
	}

	public float _pSpeedMultiplierOffScreen
	{
		get { return _pIsInCameraViewPart ? 1.0f : SPEED_MULTIPLIER_OFF_SCREEN; }
	}

	protected override void Awake()
	{
		base.Awake();

		_actorDataCharacter = GetComponent<ActorDataCharacter>();
		_actorVisualCharacter = GetComponent<ActorVisualCharacter>();

		_brain = BrainBase.CreateFor(this);
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();

		if (_brain != null && _pShouldUpdateLogic)
		{
			_brain.Update();
		}
	}

	protected virtual void FixedUpdate()
	{
		if (_brain != null && _pShouldUpdateLogic)
		{
			_brain.FixedUpdate();
		}
	}

	protected virtual void LateUpdate()
	{
		if (_brain != null && _pShouldUpdateLogic)
		{
			_brain.LateUpdate();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (_brain != null)
		{
			_brain.ShutdownAllBehaviours();
		}
	}

	public override void InitialiseActor()
	{
		base.InitialiseActor();

		StopAllMovement();
	}

	/// <summary>
	/// Stops where it stands: the brain's move order becomes the current position.
	/// </summary>
	public void StopAllMovement()
	{
		if (_brain != null)
		{
			_brain.StopAllMovement(false);
		}
	}

	/// <summary>
	/// A hit on this character. It goes through the visual part, which shows it and hands the
	/// damage back to ApplyDamage; without a visual part the damage is applied directly.
	/// </summary>
	public void TakeDamage(float amount, Vector3 pos, Vector3 normal, int damageType = 0, int damagerId = -1)
	{
		if (_actorVisualCharacter != null)
		{
			_actorVisualCharacter.TakeDamage(amount, pos, normal, damageType, damagerId);
		}
		else
		{
			ApplyDamage(amount, pos, normal, damageType, damagerId);
		}
	}

	/// <summary>
	/// The damage of a hit, taken off the character; characters that can be hurt override it.
	/// </summary>
	public virtual void ApplyDamage(float amount, Vector3 pos, Vector3 normal, int damageType, int damagerId)
	{
	}
}
