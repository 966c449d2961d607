/*
 * Rotates the object to match the main camera's forward and up directions each frame, working in
 * LateUpdate so it runs after all Update calls.
 */
using UnityEngine;

public class FaceCameraMain : MonoBehaviour
{
	// -------------------------------------------------------------------------
	private Camera _mainCamera;

	// -------------------------------------------------------------------------
	void Start()
	{
		_mainCamera = Camera.main;
	}

	// -------------------------------------------------------------------------
	void LateUpdate()
	{
		if( _mainCamera != null )
		{
			transform.LookAt( transform.position + _mainCamera.transform.rotation * Vector3.forward, _mainCamera.transform.rotation * Vector3.up );
		}
	}
}
