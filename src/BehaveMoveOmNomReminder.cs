using UnityEngine;

/// <summary>
/// The hero reminds the player of something waiting (a chest, presents, ...): it walks a little
/// towards the camera, turns to face it and thinks of it in a bubble, then carries on once the
/// bubble has gone.
/// </summary>
public class BehaveMoveOmNomReminder : BehaveBase
{
	public enum eType
	{
		REMIND = (int)eOmNomBehaviourType.MOVE_REMIND,
	}

	private const float DIST_TOWARDS_CAMERA = 1.5f;
	private const float TIME_MAX_WALK = 4.0f;
	private const float SPEED_TURN_DEG = 360.0f;

	private enum eState
	{
		WALK,
		THINK,
		DONE,
	}

	private eState _stateCurrent;
	private float _timerState;
	private Quaternion _dummyQuat;

	/// <summary>
	/// Set by whoever pushes the reminder, before its first update.
	/// </summary>
	public ThoughtBubble.eThoughtType _pThoughtType { get; set; } = ThoughtBubble.eThoughtType.NUM_TYPES;

	public override int _pBehaviourType
	{
		get { return (int)eType.REMIND; }
	}

	public override bool _pBehaviourControllingOrientation
	{
		get { return _stateCurrent == eState.THINK; }
	}

	private ActorLogicOmNom _pOwnerLogicOmNom
	{
		get { return _pOwnerActor as ActorLogicOmNom; }
	}

	public override void InitialiseData(object[] initData = null)
	{
		_stateCurrent = eState.WALK;
		_timerState = 0.0f;

		if (_pHasOwner == false)
		{
			return;
		}

		Vector3 toCamera = CameraPosition() - _pOwnerActor._pPosition;
		toCamera.y = 0.0f;
		_pOwnerBrain.IssueMoveOrder(_pOwnerActor._pPosition + toCamera.normalized * DIST_TOWARDS_CAMERA, 1);
	}

	protected override void OnUpdate()
	{
		if (_pHasOwner == false)
		{
			Finish();
			return;
		}

		_timerState += Time.deltaTime;

		switch (_stateCurrent)
		{
			case eState.WALK:
			{
				if (_pOwnerBrain._pIsAtCurrentDestination || _timerState >= TIME_MAX_WALK)
				{
					_pOwnerBrain.StopAllMovement(false);
					ThoughtBubble.ShowBubble(_pThoughtType);
					SwitchToState(ThoughtBubble._pIsShowing ? eState.THINK : eState.DONE);
				}
				break;
			}

			case eState.THINK:
			{
				FaceCamera();

				// The bubble hides itself after a while, or when the player taps it.
				if (ThoughtBubble._pIsShowing == false)
				{
					SwitchToState(eState.DONE);
				}
				break;
			}

			default:
			{
				Finish();
				break;
			}
		}
	}

	protected override void OnShutdown()
	{
		if (_stateCurrent == eState.THINK && ThoughtBubble._pIsShowing)
		{
			ThoughtBubble.HideBubble();
		}
		_stateCurrent = eState.DONE;
	}

	private void SwitchToState(eState state)
	{
		_stateCurrent = state;
		_timerState = 0.0f;

		if (state == eState.DONE)
		{
			Finish();
		}
	}

	private void FaceCamera()
	{
		Vector3 dir = CameraPosition() - _pOwnerActor._pPosition;
		dir.y = 0.0f;
		if (dir == Vector3.zero)
		{
			return;
		}

		_dummyQuat.SetLookRotation(dir.normalized, Vector3.up);
		_pOwnerActor._pRotation = Quaternion.RotateTowards(_pOwnerActor._pRotation, _dummyQuat, SPEED_TURN_DEG * Time.deltaTime);
	}

	private Vector3 CameraPosition()
	{
		if (_pOwnerLogicOmNom != null)
		{
			return _pOwnerLogicOmNom._pCameraPosition;
		}

		return Camera.main != null ? Camera.main.transform.position : Vector3.zero;
	}
}
