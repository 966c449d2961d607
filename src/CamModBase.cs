using UnityEngine;

/// <summary>
/// A camera mode: where the camera wants to be and what it wants to look at while the mode is in
/// use. ControllerCamera moves the camera there (damped if the mode asks) each frame.
/// </summary>
public class CamModBase
{
	private const float DIST_LOOK_AHEAD = 10.0f;

	protected ControllerCamera _controller;

	public CamModBase(ControllerCamera controller)
	{
		_controller = controller;
	}

	/// <summary>
	/// Whether the controller's global offset is added to the camera's position.
	/// </summary>
	public virtual bool _pUsesGlobalOffset
	{
		get { return false; }
	}

	public virtual bool _pUsesPositionDampingLookAt
	{
		get { return true; }
	}

	public virtual bool _pUsesPositionDampingCamPos
	{
		get { return true; }
	}

	public virtual Vector3 _pPosCamDesired
	{
		get { return ControllerCamera._pPosCamera; }
	}

	public virtual Vector3 _pPosLookAtDesired
	{
		get
		{
			Camera cam = ControllerCamera._pCamera;
			return cam != null ? cam.transform.position + cam.transform.forward * DIST_LOOK_AHEAD : Vector3.zero;
		}
	}

	/// <summary>
	/// Roll around the view direction, in degrees.
	/// </summary>
	public virtual float _pRollDesired
	{
		get { return 0.0f; }
	}

	public virtual eCameraMods _pModType
	{
		get { return eCameraMods.NONE; }
	}

	public virtual void StartUse(object[] startingData = null)
	{
	}

	public virtual void Update()
	{
	}

	public virtual void FinishUse()
	{
	}
}
