using UnityEngine;

/// <summary>
/// The look of a character: whether it is in the camera's view, the movement system that plays its
/// moves, and its reactions to hits and death (subclasses add the effects and sounds).
/// </summary>
public class ActorVisualCharacter : MonoBehaviour
{
	/// <summary>
	/// Part of the view kept clear at each edge when judging whether the character is wholly in
	/// view.
	/// </summary>
	private const float VIEWPORT_MARGIN_FULL = 0.05f;

	protected ActorLogicCharacter _actorLogic;
	protected MovementSystemBase _movementSystem;

	/// <summary>
	/// True until the first Update after the character is (re)enabled.
	/// </summary>
	protected bool _firstUpdate = true;

	protected bool _isInCameraViewPart = true;
	protected bool _isInCameraViewFull = true;

	public MovementSystemBase _pMovementSystem
	{
		get { return _movementSystem; }
	}

	public bool _pIsInCameraViewPart
	{
		get { return _isInCameraViewPart; }
	}

	/// <summary>
	/// The point others aim at, where hit effects and sounds play.
	/// </summary>
	protected Vector3 _pTargetPos
	{
		get { return _actorLogic != null ? _actorLogic._pTargetPos : transform.position; }
	}

	protected virtual void Awake()
	{
		_actorLogic = GetComponent<ActorLogicCharacter>();
		_movementSystem = GetComponent<MovementSystemBase>();
	}

	protected virtual void OnEnable()
	{
		_firstUpdate = true;
	}

	protected virtual void Update()
	{
		UpdateInCameraView();
		UpdateSpellEffects();

		_firstUpdate = false;
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// In view when the point it is aimed at projects inside the main camera's view, in front of
	/// it.
	/// </summary>
	protected virtual void UpdateInCameraView()
	{
		Camera cam = Camera.main;
		if (cam == null)
		{
			_isInCameraViewPart = true;
			_isInCameraViewFull = true;
			return;
		}

		Vector3 viewPos = cam.WorldToViewportPoint(_pTargetPos);

		_isInCameraViewPart = viewPos.z >= 0.0f && viewPos.x >= 0.0f && viewPos.x <= 1.0f && viewPos.y >= 0.0f && viewPos.y <= 1.0f;
		_isInCameraViewFull = viewPos.z >= 0.0f &&
							  viewPos.x >= VIEWPORT_MARGIN_FULL && viewPos.x <= 1.0f - VIEWPORT_MARGIN_FULL &&
							  viewPos.y >= VIEWPORT_MARGIN_FULL && viewPos.y <= 1.0f - VIEWPORT_MARGIN_FULL;
	}

	protected virtual void UpdateSpellEffects()
	{
	}

	/// <summary>
	/// A hit: the damage goes to the logic first (which may kill the character, calling OnDeath),
	/// then subclasses show the hit.
	/// </summary>
	public virtual void TakeDamage(float amount, Vector3 pos, Vector3 normal, int damageType = 0, int damagerId = -1)
	{
		if (_actorLogic != null)
		{
			_actorLogic.ApplyDamage(amount, pos, normal, damageType, damagerId);
		}
	}

	public virtual void OnDeath(bool quiet = false, int damageType = 0, int killerId = -1)
	{
	}
}
