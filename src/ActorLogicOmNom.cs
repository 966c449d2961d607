/*
 * Controls Om Nom as a monster actor: it moves straight to the brain's destination at no less than
 * 3 units per second, faces a nearby threat or else its destination, and raises _OnInteract when
 * clicked. The behaviour mode gates both clicks and threat-facing: clicks count only in
 * WANDER_MODE, and a threat is faced only outside it. Movement and orientation step aside whenever
 * the movement system has taken control of them.
 */
using UnityEngine;
using System;

public class ActorLogicOmNom : ActorLogicMonster
{
    #region Constants


    public enum eBehaviourMode
    {
        NOMMIE_MODE,
        WANDER_MODE
    }

    private const float DIST_TO_LOOK_AT_THREAT = 2.5f;

    #endregion

    #region Data

    public event Action _OnInteract;

    private bool _isInteractable = true;
    private Vector3 _cameraPosition;
    private Quaternion _dummyQuat;

    private eBehaviourMode _behaviourmode = eBehaviourMode.WANDER_MODE;
    private bool _isCastingSpell;
    private bool _isEatingFruit;

    #endregion

    #region Getters and Setters
    /// <summary>
    /// Casts the inherited monster data and visual fields, so they must hold the OmNom subclasses
    /// or the cast throws InvalidCastException.
    /// </summary>
    public ActorDataOmNom   _pActorDataOmNom    { get { return (ActorDataOmNom)_actorDataMonster; } }
    public ActorVisualOmNom _pActorVisualOmNom  { get { return (ActorVisualOmNom)_actorVisMonster; } }

    public bool _pIsInteractable
    {
        get { return _isInteractable; }
        set { _isInteractable = value; }
    }
    public Vector3 _pCameraPosition { get { return _cameraPosition; } }

    public eBehaviourMode _pBehaviourMode
    {
        get { return _behaviourmode; }
        set
        {
            _behaviourmode = value;
        }
    }

    public bool _pIsEatingFruit
    {
        get
        {
            if (_pMovementSystem == null)
            {
                return false;
            }

            // Assumes the movement system is a MovementSystemOmNom; the cast throws for any other
            // type.
            return ((MovementSystemOmNom)_pMovementSystem)._pIsEatingFruit;
        }
    }
    

    #endregion

    #region From ActorLogicMonster...

    protected override void Awake()
    {
        base.Awake();

        // The main camera's position is captured once here, so Camera.main must exist by Awake,
        // and later camera moves are not reflected.
        _cameraPosition = Camera.main.transform.position;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Unity calls this for a click on this object's collider; the event fires only in WANDER_MODE,
    /// only with the HUD on top, and only if something has subscribed.
    /// </summary>
    private void OnMouseDown()
    {
        if (_behaviourmode != eBehaviourMode.WANDER_MODE)
        {
            return;
        }
        if (ScreenHelper._pHudOnTop == false)
        {
            return;
        }

        if (_OnInteract != null)
        {
            _OnInteract.Invoke();
        }
    }

    protected override void UpdateMovement()
    {
        if (_pMovementSystem != null && _pMovementSystem._pMoveControllingMovement == true)
        {
            return;
        }

        if (_pBrain == null)
        {
            return;
        }

        if (_pBrain._pIsAtCurrentDestination == true)
        {
            ResolveOurCharacterCollisions();
            return;
        }

        // Speed is at least 3, so a max speed of 2 still moves 0.3 in a 0.1 s frame, and
        // MoveTowards stops exactly on the destination instead of overshooting.
        float speed = Mathf.Max(_pActorDataCharacter._pSpeedMax, 3f);

        _pPosition = Vector3.MoveTowards(_pPosition, _pBrain._pDestinationPos, speed * Time.deltaTime);

        ResolveOurCharacterCollisions();
    }

    protected override void UpdateOrientaton()
    {
        if (_pMovementSystem != null && _pMovementSystem._pMoveControllingOrientation == true)
        {
            return;
        }

        if (_pBrain == null)
        {
            return;
        }

        // Enemy Om Noms leave their rotation untouched here.
        if (_pIsEnemy == true)
        {
            return;
        }

        // When this branch is taken but the flat direction is zero, the destination branch is not
        // tried, so rotation stays put for that frame.
        if (_pBrain._pHasTargetValid == true && _pBrain._pTargetInfo._distToTarget <= DIST_TO_LOOK_AT_THREAT && _behaviourmode != eBehaviourMode.WANDER_MODE)
        {
            if (_pBrain._pTargetInfo._dirToTargetFlat != Vector3.zero)
            {
                _dummyQuat.SetLookRotation(_pBrain._pTargetInfo._dirToTargetFlat, Vector3.up);
                _pRotation = Quaternion.RotateTowards(_pRotation, _dummyQuat, _pActorDataCharacter._pAngVelDeg * Time.deltaTime);
                return;
            }
        }
        else if (_pBrain._pIsAtCurrentDestination == false)
        {
            _dummyVec1 = _pBrain._pDestinationPos - _pPosition;
            if (_dummyVec1 != Vector3.zero)
            {
                _dummyQuat.SetLookRotation(_dummyVec1.normalized, Vector3.up);
                _pRotation = Quaternion.RotateTowards(_pRotation, _dummyQuat, _pActorDataCharacter._pAngVelDeg * Time.deltaTime);
            }
        }
    }

    #endregion
}
