/*
 * Moves and zooms a camera rig toward a focal target and back to its starting pose, keeping it
 * within one unit of its start on X and Z. SetFocalTarget switches to zoom mode.
 * RemoveFocalTarget, also called when ControllerEnviroMill announces a scene change, switches
 * back. A static instance gives other code access to the first one created.
 */
using UnityEngine;

public class CameraFocusController : MonoBehaviour
{
	// -------------------------------------------------------------------------
	private const string DEBUG_LOG_PREFIX = "[CameraFocusController] ";

	private const float ZOOM_SPEED = 4.0f;
	private const float MOVE_SPEED = 1.0f;

	// -------------------------------------------------------------------------
	private static CameraFocusController _instance;

	[SerializeField] private Camera _camera;

	private Transform _focalTarget;
	private Vector3 _startPosition;
	private bool _doZoom;

	// Used to limit camera based on start position.
	private float _maxXPos;
	private float _minXPos;
	private float _maxZPos;
	private float _minZPos;

	private float _startFOV;
	
	// -------------------------------------------------------------------------
	public static CameraFocusController _pInstance
	{
		get
		{
			return _instance;
		}
	}

	// -------------------------------------------------------------------------
	private void Awake()
	{
		if( _instance == null )
		{
			_instance = this;
		}

		_startPosition = transform.position;

		// Bounds are fixed from the position at Awake: a start of (3, 5, 7) limits X to 2..4 and Z
		// to 6..8, with Y free.
		_maxXPos = _startPosition.x + 1;
		_minXPos = _startPosition.x - 1;
		_maxZPos = _startPosition.z + 1;
		_minZPos = _startPosition.z - 1;

		if( _camera != null )
		{
			_startFOV = _camera.fieldOfView;
		}

		ControllerEnviroMill._OnSceneChangeChosen += OnSceneChangeChosen;
	}
	
	// ------------------------------------------------------------------------
	private void OnSceneChangeChosen( Vector3 dummyVector )
	{
		RemoveFocalTarget();
	}

	// -------------------------------------------------------------------------
	private void Update()
	{
		if( _doZoom )
		{
			Vector3 targetPos = new Vector3( _focalTarget.position.x, transform.position.y, _focalTarget.position.z );
			// Y stays at its current height, so only the horizontal position chases the target;
			// the Lerp factor makes the move ease out rather than run at constant speed.
			transform.position = Vector3.Lerp( transform.position, targetPos, Time.deltaTime * MOVE_SPEED );

			if( _camera != null )
			{
				// Zooms in by narrowing the field of view toward 15 degrees below the start, so a
				// start of 60 eases toward 45.
				_camera.fieldOfView = Mathf.Lerp( _camera.fieldOfView, _startFOV - 15.0f, Time.deltaTime * ZOOM_SPEED );
			}
		}
		else
		{
			transform.position = Vector3.Lerp( transform.position, _startPosition, Time.deltaTime * MOVE_SPEED );

			if( _camera != null )
			{
				_camera.fieldOfView = Mathf.Lerp( _camera.fieldOfView, _startFOV, Time.deltaTime * ZOOM_SPEED );
			}
		}

		// Clamping after both branches keeps a target outside the bounds from pulling the camera
		// more than one unit away from its start.
		transform.position = new Vector3( Mathf.Clamp( transform.position.x, _minXPos, _maxXPos ), transform.position.y, Mathf.Clamp( transform.position.z, _minZPos, _maxZPos ) );
	}

	// ------------------------------------------------------------------------
	public void SetFocalTarget( Transform target )
	{
		_focalTarget = target;
		_doZoom = true;
	}

	// -------------------------------------------------------------------------
	public void RemoveFocalTarget()
	{
		_doZoom = false;
	}

	// -------------------------------------------------------------------------
	private void OnDestroy()
	{
		ControllerEnviroMill._OnSceneChangeChosen -= OnSceneChangeChosen;

		if( _instance != null )
		{
			_instance = null;
		}
	}
}
