/*
 * Drives OmNom's idle fidgets and its reaction to being poked. InitialiseData subscribes
 * OnInteracted to the actor's interact event, and each poke plays the POKED move with a random
 * entertain id unless one is already playing. Each update counts down a random 6 to 8 second timer
 * while OmNom is neither eating nor being poked. When the timer runs out, a random MISC move plays
 * with its camera-look flag taken from the table. OnShutdown removes the event handler, so
 * initialise and shutdown must be paired.
 */
using System.Collections.Generic;
using UnityEngine;

public class BehaveInteractOmNom : BehaveBase
{
    private const float LOOKAT_CAMERA_SPEED = 12.0f;
    private const float MISC_BEHAVE_TIME_MIN = 6.0f;
    private const float MISC_BEHAVE_TIME_MAX = 8.0f;

    /// <summary>
    /// Keyed by misc move id; the indexer throws if _pRandomMiscId returns an id other than 0 to 3,
    /// so every misc id needs an entry here.
    /// </summary>
    private Dictionary<int, bool> _animationCameraLookDict;

    /// <summary>
    /// Snapshot taken in InitialiseData; Vector3 is a value type, so later camera moves are not
    /// reflected here.
    /// </summary>
    private Vector3 _cameraPosition;

    /// <summary>
    /// Seconds left before the next misc move is attempted.
    /// </summary>
    private float _timer;

    public override int _pBehaviourType
    {
        get { return (int)eOmNomBehaviourType.SPECIAL_INTERACT; }
    }

    protected BrainOmNom _pOwnerBrainOmNom
    {
        get { return _pOwnerBrain as BrainOmNom; }
    }

    /// <summary>
    /// Each accessor in this chain returns null as soon as the link before it is missing, so
    /// callers only null-check the end result.
    /// </summary>
    protected ActorLogicOmNom _pOwnerLogicOmNom
    {
        get
        {
            if (_pOwnerActor == null)
            {
                return null;
            }
            else
            {
                return _pOwnerActor as ActorLogicOmNom;
            }
        }
    }

    protected ActorVisualOmNom _pOwnerVisOmNom
    {
        get
        {
            if (_pOwnerLogicOmNom == null)
            {
                return null;
            }
            else
            {
                return _pOwnerLogicOmNom._pActorVisualOmNom;
            }
        }
    }

    protected MovementSystemOmNom _pOwnerMoveSysOmNom
    {
        get
        {
            if (_pOwnerVisOmNom == null)
            {
                return null;
            }
            else
            {
                return _pOwnerVisOmNom._pMovementSystem as MovementSystemOmNom;
            }
        }
    }

    public BehaveInteractOmNom()
    {
        _animationCameraLookDict = new Dictionary<int, bool>()
        {
            { 0, true},
            { 1, true},
            { 2, true},
            { 3, true},
        };
    }

    public override void InitialiseData(object[] initData = null)
    {
        if (_pOwnerBrain == null)
        {
            return;
        }

        if (_pOwnerBrain._pOwnerActor == null)
        {
            return;
        }

        if (_pOwnerLogicOmNom == null)
        {
            return;
        }

        _cameraPosition = _pOwnerLogicOmNom._pCameraPosition;
        // Must be matched by the removal in OnShutdown; running InitialiseData twice without a
        // shutdown between them would add the handler twice and run OnInteracted twice per poke.
        _pOwnerLogicOmNom._OnInteract += OnInteracted;

        // Float Random.Range is inclusive at both ends, so the first wait is anywhere from 6 to 8
        // seconds.
        _timer = Random.Range(MISC_BEHAVE_TIME_MIN, MISC_BEHAVE_TIME_MAX);
    }

    protected override void OnUpdate()
    {
        if (_pHasOwner == false)
        {
            return;
        }

        if (_pOwnerLogicOmNom == null)
        {
            return;
        }

        // While OmNomController has a target fruit the whole update is skipped, so the timer
        // neither counts down nor resets.
        if (OmNomController._pInstance?._pTargetFruit != null)
        {
            return;
        }

        if (_pOwnerLogicOmNom._pIsEatingFruit)
        {
            // Resetting every frame while eating means a misc move can start no sooner than 6
            // seconds after eating ends.
            _timer = Random.Range(MISC_BEHAVE_TIME_MIN, MISC_BEHAVE_TIME_MAX);
        }
        else if (_pOwnerLogicOmNom._pActorVisualCharacter._pMovementSystem.IsPlayingMove(MovementSystemBase.MOVE_ID_OMNOM_POKED) == false)
        {
            // The countdown only advances in frames where the poke move is not playing, so pokes
            // pause the timer.
            _timer -= Time.deltaTime;
            if (_timer <= 0)
            {
                // The timer is re-rolled before the misc check, so if a misc move is still playing
                // this attempt is dropped and a fresh 6 to 8 second wait begins.
                _timer = Random.Range(MISC_BEHAVE_TIME_MIN, MISC_BEHAVE_TIME_MAX);
                if (_pOwnerLogicOmNom._pActorVisualCharacter._pMovementSystem.IsPlayingMove(MovementSystemBase.MOVE_ID_OMNOM_MISC) == false)
                {
                    var move = _pOwnerLogicOmNom._pActorDataOmNom._pRandomMiscId;
                    // Camera-look flag for the chosen move, passed to PlayMove along with the id.
                    var body = _animationCameraLookDict[move];

                    _pOwnerLogicOmNom._pActorVisualCharacter._pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_OMNOM_MISC, true, true, move, body);
                }
            }
        }
    }

    protected override void OnFixedUpdate()
    {
        
    }

    protected override void OnLateUpdate()
    {
        
    }

    protected override void OnShutdown()
    {
        if (_pOwnerLogicOmNom != null)
        {
            _pOwnerLogicOmNom._OnInteract -= OnInteracted;
        }
    }

    protected override void OnPause()
    {
        
    }

    protected override void OnUnPause()
    {
        
    }

    /// <summary>
    /// Pokes that arrive while the POKED move is playing are ignored, so rapid interactions do not
    /// restart the animation.
    /// </summary>
    private void OnInteracted()
    {
        if (_pOwnerLogicOmNom._pActorVisualCharacter._pMovementSystem.IsPlayingMove(MovementSystemBase.MOVE_ID_OMNOM_POKED) == false)
        {
            _pOwnerLogicOmNom._pActorVisualCharacter._pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_OMNOM_POKED, false, false, _pOwnerLogicOmNom._pActorDataOmNom._pRandomEntertainId);
        }
    }
}
