/*
 * Each LateUpdate, the scene camera moves toward the position and look-at point that the current
 * camera mode asks for. Each of the two is damped or not as the mode asks, and the mode's roll is
 * then added. Awake builds the modes once and keeps them in a dictionary by type. A switch
 * finishes the old mode before it starts the new one. With no mode, the camera eases back to the
 * pose recorded in Awake, snaps to it, and is then left alone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the scene's camera through camera modes (the nursery's arrival, its view of the
/// nomballs, an evolution). In NONE the camera goes back to where it started and is then left
/// alone. The nursery's arrival mode hands over to the nomball view once the camera has arrived.
/// </summary>
public class ControllerCamera : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ControllerCamera - ";

	/// <summary>
	/// How quickly damped positions close the gap, per second.
	/// </summary>
	private const float SPEED_DAMPING = 3.0f;

	/// <summary>
	/// Counts as arrived, both for handing over from the arrival mode and for ending the return to
	/// the start pose.
	/// </summary>
	private const float DIST_ARRIVED = 0.05f;
	private const float SPEED_TURN_DEG = 90.0f;
	private const float DIST_LOOK_AHEAD = 10.0f;

	private static ControllerCamera _instance;

	[SerializeField]
	private Camera _camera = null;

	/// <summary>
	/// Added to the camera's position by the modes that use it.
	/// </summary>
	[SerializeField]
	private Vector3 _globalOffset = Vector3.zero;

	private Dictionary<eCameraMods, CamModBase> _mods;
	private CamModBase _modCurrent;
	private eCameraMods _modTypeCurrent = eCameraMods.NONE;

	private Vector3 _posStart;
	private Quaternion _rotStart;
	private Vector3 _posLookAt;
	/// <summary>
	/// True from a switch to NONE until the start pose is reached; after that, LateUpdate no longer
	/// touches the camera.
	/// </summary>
	private bool _returningToStart;

	/// <summary>
	/// Falls back to Camera.main when there is no controller or it has no camera, so modes can
	/// still read a position.
	/// </summary>
	public static Camera _pCamera
	{
		get
		{
			if (_instance != null && _instance._camera != null)
			{
				return _instance._camera;
			}
			return Camera.main;
		}
	}

	public static Vector3 _pPosCamera
	{
		get
		{
			Camera cam = _pCamera;
			return cam != null ? cam.transform.position : Vector3.zero;
		}
	}

	public static eCameraMods _pCurrentModType
	{
		get { return _instance != null ? _instance._modTypeCurrent : eCameraMods.NONE; }
	}

	public static void SwitchToMod(eCameraMods type)
	{
		if (_instance == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no camera controller for " + type);
			return;
		}

		_instance.DoSwitchToMod(type);
	}

	private void Awake()
	{
		// Only the first controller becomes the instance; any later one builds its own modes but
		// is never reached by SwitchToMod.
		if (_instance == null)
		{
			_instance = this;
		}

		if (_camera == null)
		{
			_camera = GetComponent<Camera>();
		}
		if (_camera == null)
		{
			_camera = Camera.main;
		}

		_mods = new Dictionary<eCameraMods, CamModBase>()
		{
			{ eCameraMods.NURSERY_ARRIVE, new CamModNurseryArrive(this) },
			{ eCameraMods.NURSERY_AVERAGE_POS, new CamModLookAvePosAnchoredPivot(this) },
			{ eCameraMods.NURSERY_EVOLVE, new CamModNurseryEvolve(this) },
		};

		if (_camera != null)
		{
			// The start pose is recorded only here, and it is what NONE returns to.
			_posStart = _camera.transform.position;
			_rotStart = _camera.transform.rotation;
			_posLookAt = _posStart + _camera.transform.forward * DIST_LOOK_AHEAD;
		}
	}

	private void OnDestroy()
	{
		if (_modCurrent != null)
		{
			_modCurrent.FinishUse();
			_modCurrent = null;
		}

		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void DoSwitchToMod(eCameraMods type)
	{
		if (_modCurrent != null)
		{
			_modCurrent.FinishUse();
			_modCurrent = null;
		}

		_modTypeCurrent = type;

		CamModBase mod;
		// NONE and any type missing from the dictionary both end in NONE and start the return.
		if (type != eCameraMods.NONE && _mods.TryGetValue(type, out mod))
		{
			_modCurrent = mod;
			_modCurrent.StartUse(null);
			_returningToStart = false;
		}
		else
		{
			_modTypeCurrent = eCameraMods.NONE;
			_returningToStart = true;
		}
	}

	private void LateUpdate()
	{
		if (_camera == null)
		{
			return;
		}

		Transform camTrans = _camera.transform;

		if (_modCurrent == null)
		{
			UpdateReturnToStart(camTrans);
			return;
		}

		_modCurrent.Update();

		Vector3 posDesired = _modCurrent._pPosCamDesired;
		if (_modCurrent._pUsesGlobalOffset)
		{
			posDesired += _globalOffset;
		}

		Vector3 lookAtDesired = _modCurrent._pPosLookAtDesired;
		// Example: at 60 fps, 3 × 0.0167 ≈ 0.05, so each frame closes about 5% of the gap. The
		// clamp stops frames longer than a third of a second from overshooting.
		float blend = Mathf.Clamp01(SPEED_DAMPING * Time.deltaTime);

		camTrans.position = _modCurrent._pUsesPositionDampingCamPos ? Vector3.Lerp(camTrans.position, posDesired, blend) : posDesired;
		_posLookAt = _modCurrent._pUsesPositionDampingLookAt ? Vector3.Lerp(_posLookAt, lookAtDesired, blend) : lookAtDesired;

		Vector3 dir = _posLookAt - camTrans.position;
		// A zero direction cannot give a rotation, so the last frame's rotation is kept.
		if (dir != Vector3.zero)
		{
			// The roll is applied after the look rotation, so it turns about the view axis.
			camTrans.rotation = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(0.0f, 0.0f, _modCurrent._pRollDesired);
		}

		// The arrival is over once the camera is there: the nomballs' view takes over.
		if (_modTypeCurrent == eCameraMods.NURSERY_ARRIVE && (camTrans.position - posDesired).magnitude <= DIST_ARRIVED)
		{
			DoSwitchToMod(eCameraMods.NURSERY_AVERAGE_POS);
		}
	}

	private void UpdateReturnToStart(Transform camTrans)
	{
		if (_returningToStart == false)
		{
			return;
		}

		float blend = Mathf.Clamp01(SPEED_DAMPING * Time.deltaTime);
		camTrans.position = Vector3.Lerp(camTrans.position, _posStart, blend);
		// The rotation turns at a fixed rate and may not have finished when the position arrives;
		// the snap below completes it.
		camTrans.rotation = Quaternion.RotateTowards(camTrans.rotation, _rotStart, SPEED_TURN_DEG * Time.deltaTime);

		if ((camTrans.position - _posStart).magnitude <= DIST_ARRIVED)
		{
			camTrans.position = _posStart;
			camTrans.rotation = _rotStart;
			// The look-at point is reset so that the next mode's damped look-at starts from
			// straight ahead.
			_posLookAt = _posStart + camTrans.forward * DIST_LOOK_AHEAD;
			_returningToStart = false;
		}
	}
}
