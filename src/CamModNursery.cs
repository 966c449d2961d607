/*
 * Three camera modes for the nursery, each reading the nursery's CameraData from ControllerNursery
 * when it starts and exposing desired camera and look-at positions with no roll. The arrive mode
 * fixes both at start. The anchored-pivot mode tracks half the average nomball position each frame
 * and slides the camera back from an anchor when not all nomballs are in view. The evolve mode
 * holds the camera at an evolve point and looks between the evolving nomball and the dark crystal.
 * Each mode stays idle if the controller or its CameraData is missing.
 */
using UnityEngine;

public class CamModNurseryArrive : CamModBase
{
	// ---------------------------------------------------------------------
	private Vector3 _posCamDesired;
	private Vector3 _posLookAtDesired;

	private CameraData _camDataNursery;
	
	// -----------------------------------------------------------
	public override bool _pUsesGlobalOffset { get { return false; } }
	public override bool _pUsesPositionDampingLookAt { get { return true; } }
	public override bool _pUsesPositionDampingCamPos { get { return true; } }
	
	public override Vector3 _pPosCamDesired { get { return _posCamDesired; } }
	public override Vector3 _pPosLookAtDesired { get { return _posLookAtDesired; } }
	public override float _pRollDesired { get { return 0.0f; } }
	
	// -------------------------------------------------------
	public override eCameraMods _pModType { get { return eCameraMods.NURSERY_AVERAGE_POS; } }

	// -----------------------------------------------------------
	public CamModNurseryArrive( ControllerCamera controller ) : base( controller )
	{

	}

	// -----------------------------------------------------------
	public override void Update()
	{
		base.Update();

		// _camDataNursery stays null when StartUse found no controller or data, and this mode
		// computes nothing per frame either way.
		if( _camDataNursery == null )
		{
			return;
		}
	}

	// -----------------------------------------------------------
	public override void StartUse( object[] startingData = null )
	{
		base.StartUse( null );

		if( ControllerNursery._pInstance == null )
		{
			return;
		}

		_camDataNursery = ControllerNursery._pInstance._pCamData;

		if( _camDataNursery == null )
		{
			return;
		}

		if( _camDataNursery._startPosAndOri != null )
		{
			// The camera sits at the arrive transform and looks one unit along its forward, so the
			// view matches that transform's facing.
			_posCamDesired = _camDataNursery._arrivePos.position;
			_posLookAtDesired = _posCamDesired + _camDataNursery._arrivePos.forward;
		}
	}

	// -----------------------------------------------------------
	public override void FinishUse()
	{
		base.FinishUse();
	}
}

public class CamModLookAvePosAnchoredPivot : CamModBase
{
	// ---------------------------------------------------------------------
	private const float SPEED_OFFSET_MOVE = 2.0f;
	private const float DISP_MAX = 5.0f;

	private float _offsetFromAnchor;
	private Vector3 _posCamDesired;
	private Vector3 _posLookAtDesired;

	private Vector3 _dirAnchorToLookAt;

	private CameraData _camDataNursery;

	// -----------------------------------------------------------
	public override bool _pUsesGlobalOffset { get { return true; } }
	public override bool _pUsesPositionDampingLookAt { get { return true; } }
	public override bool _pUsesPositionDampingCamPos { get { return true; } }
	
	public override Vector3 _pPosCamDesired { get { return _posCamDesired; } }
	public override Vector3 _pPosLookAtDesired { get { return _posLookAtDesired; } }
	public override float _pRollDesired { get { return 0.0f; } }
	
	// -------------------------------------------------------
	public override eCameraMods _pModType { get { return eCameraMods.NURSERY_AVERAGE_POS; } }

	// -----------------------------------------------------------
	public CamModLookAvePosAnchoredPivot( ControllerCamera controller ) : base( controller )
	{

	}

	// -----------------------------------------------------------
	public override void Update()
	{
		base.Update();
		
		if( _camDataNursery == null )
		{
			return;
		}

		// The look-at point is updated first because the camera position is derived from the
		// direction toward it.
		UpdatePosLookAtDesired();
		UpdatePosCamDesired();
	}

	// -----------------------------------------------------------
	public override void StartUse( object[] startingData = null )
	{
		base.StartUse( null );

		// Resetting the offset makes each use put the camera on the anchor from its first Update.
		_offsetFromAnchor = 0.0f;

		if( ControllerNursery._pInstance == null )
		{
			return;
		}

		_camDataNursery = ControllerNursery._pInstance._pCamData;

		if( _camDataNursery == null )
		{
			return;
		}

		if( _camDataNursery._startPosAndOri != null )
		{
			_posCamDesired = _camDataNursery._startPosAndOri.position;
			// Scaling a position by 0.5 gives the point halfway between the world origin and the
			// average: an average of (4, 0, 8) gives (2, 0, 4).
			_posLookAtDesired = ActorDataNomball.GetAverageNomballPosition() * 0.5f;
		}
	}

	// -----------------------------------------------------------
	public override void FinishUse()
	{
		base.FinishUse();
	}
	
	// -----------------------------------------------------------
	private void UpdatePosCamDesired()
	{
		_dirAnchorToLookAt = ( _posLookAtDesired - _camDataNursery._anchorPos.position ).normalized;

		bool areNomballsInView = ActorDataNomball.AreAllNomballsInView();
		
		// Moves 2 units per second toward 0 while all nomballs are in view and toward 5 otherwise,
		// so a full pull-back takes 2.5 s.
		_offsetFromAnchor = Mathf.MoveTowards
		(
			_offsetFromAnchor, 
			( areNomballsInView ) ? 0.0f : DISP_MAX,
			SPEED_OFFSET_MOVE * Time.deltaTime
		); 
		
		// Places the camera behind the anchor on the line away from the look-at point: anchor (0,
		// 0, 0), look-at (0, 0, 10) and offset 5 give (0, 0, -5).
		_posCamDesired = _camDataNursery._anchorPos.position + -_dirAnchorToLookAt * _offsetFromAnchor;
	}

	// -----------------------------------------------------------
	private void UpdatePosLookAtDesired()
	{
		_posLookAtDesired = ActorDataNomball.GetAverageNomballPosition() * 0.5f;
	}
}

public class CamModNurseryEvolve : CamModBase
{
	// ---------------------------------------------------------------------
	private Vector3 _posCamDesired;
	private Vector3 _posLookAtDesired;
	
	private CameraData _camDataNursery;
	private ActorLogicNomball _actorNomballEvolver;

	// -----------------------------------------------------------
	public override bool _pUsesGlobalOffset { get { return false; } }
	public override bool _pUsesPositionDampingLookAt { get { return true; } }
	public override bool _pUsesPositionDampingCamPos { get { return true; } }
	
	public override Vector3 _pPosCamDesired { get { return _posCamDesired; } }
	public override Vector3 _pPosLookAtDesired { get { return _posLookAtDesired; } }
	public override float _pRollDesired { get { return 0.0f; } }
	
	// -------------------------------------------------------
	public override eCameraMods _pModType { get { return eCameraMods.NURSERY_AVERAGE_POS; } }

	// -----------------------------------------------------------
	public CamModNurseryEvolve( ControllerCamera controller ) : base( controller )
	{

	}

	// -----------------------------------------------------------
	public override void Update()
	{
		base.Update();
		
		if( _camDataNursery == null )
		{
			return;
		}

		if( ControllerNursery._pInstance == null )
		{
			return;
		}

		// Read every frame so the look-at point follows whichever nomball the nursery is evolving
		// at the moment.
		_actorNomballEvolver = ControllerNursery._pInstance._pEvolvingNomball;

		UpdatePosLookAtDesired();
		UpdatePosCamDesired();
	}

	// -----------------------------------------------------------
	public override void StartUse( object[] startingData = null )
	{
		base.StartUse( null );

		if( ControllerNursery._pInstance == null )
		{
			return;
		}

		_camDataNursery = ControllerNursery._pInstance._pCamData;

		if( _camDataNursery == null )
		{
			return;
		}

		if( _camDataNursery._startPosAndOri != null )
		{
			// The camera position is set once here and not changed by Update.
			_posCamDesired = _camDataNursery._evolvePos.position;

			// Here _actorNomballEvolver holds whatever the last Update read, null on the first
			// use, in which case the evolve transform's position is used.
			UpdatePosLookAtDesired();
		}
	}

	// -----------------------------------------------------------
	public override void FinishUse()
	{
		base.FinishUse();
	}
	
	// -----------------------------------------------------------
	private void UpdatePosCamDesired()
	{
	}

	// -----------------------------------------------------------
	private void UpdatePosLookAtDesired()
	{
		// Halfway between the evolver's target and the dark crystal, then lowered by 3: target (0,
		// 0, 0) and crystal (10, 4, 0) give (5, 2, 0), then (5, -1, 0).
		_posLookAtDesired = ( _actorNomballEvolver != null ) ?
			( _actorNomballEvolver._pTargetPos + ( ControllerNursery._pInstance._pPosDarkCrystal - _actorNomballEvolver._pTargetPos ) * 0.5f ) :
			ControllerNursery._pInstance._pTransEvolve.position;

		_posLookAtDesired.y -= 3;
	}
}
