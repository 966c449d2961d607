/*
 * Makes a nomball watch while another nomball evolves. Initialising sets the nomball's witnessing
 * flag, and shutting down clears it. The nomball walks to a random witness position, then stops,
 * plays the witness move and keeps turning toward the dark crystal. Each update finishes the
 * behaviour as soon as there is no nursery or no nomball is evolving. Pause, shutdown or a lost
 * brain drop back to UNSET, which stops movement, and from UNSET a new witness position is chosen.
 */
using UnityEngine;

public class BehaveMoveNomballWitness : BehaveBase
{
    private const float DEBUG_SPHERE_RADIUS = 0.25f;

    private enum eState
    {
        MNBW_UNSET = 0
        , MNBW_MOVING_TOWARDS
        , MNBW_STANDING

        , NUM_MNBW_STATES
    }

    private eState _stateCurrent = eState.MNBW_UNSET;
    private float _timerBehaviour = 0;
    private float _timerState = 0;

    private Vector3 _currentDest;

    private Vector3 _dirToDarkCrystal;
    private Quaternion _dummyQuat;

    public override int _pBehaviourType
    {
        get { return (int)eNomballBehaviourType.MOVE_WITNESS; }
    }

    public override bool _pBehaviourControllingOrientation
    {
        // Only while standing; during the walk, orientation is left to movement.
        get { return _stateCurrent == eState.MNBW_STANDING; }
    }

    private ActorLogicNomball _pOwnerActorNomball
    {
        get { return _pOwnerActor as ActorLogicNomball; }
    }

    public override void InitialiseData(object[] initData = null)
    {
        _stateCurrent = eState.MNBW_UNSET;
        _timerBehaviour = 0;
        _timerState = 0;

        // Assumes the owner actor is an ActorLogicNomball; unlike OnShutdown, nothing here checks
        // for null.
        _pOwnerActorNomball._pActorDataNomball.SetFlagNomball(eNomballFlags.IS_WITNESSING, true);
    }

    protected override void OnUpdate()
    {
        if (_pOwnerBrain == null && _stateCurrent != eState.MNBW_UNSET)
        {
            SwitchToState(eState.MNBW_UNSET);
            return;
        }

        _timerBehaviour += Time.deltaTime;
        _timerState += Time.deltaTime;

        // Checked before the state dispatch, so a witness finishes even mid-walk as soon as
        // evolving stops.
        if (ControllerNursery._pInstance == null || !ControllerNursery._pInstance._pAnyNomballsEvolving)
        {
            Finish();
            return;
        }

        switch (_stateCurrent)
        {
            case eState.MNBW_STANDING:
                {
                    UpdateStanding();
                    break;
                }

            case eState.MNBW_MOVING_TOWARDS:
                {
                    UpdateMovingTowards();
                    break;
                }

            default:
                {
                    UpdateUnset();
                    break;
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
        if (_pOwnerActorNomball != null)
        {
            // The flag is cleared first, then movement is stopped through the UNSET switch.
            _pOwnerActorNomball._pActorDataNomball.SetFlagNomball(eNomballFlags.IS_WITNESSING, false);
        }

        if (_stateCurrent != eState.MNBW_UNSET)
        {
            SwitchToState(eState.MNBW_UNSET);
        }
    }

    protected override void OnPause()
    {
        if (_stateCurrent != eState.MNBW_UNSET)
        {
            SwitchToState(eState.MNBW_UNSET);
        }
    }

    protected override void OnUnPause()
    {
        
    }



    private void SwitchToState(eState stateNew)
    {
        eState prev = _stateCurrent;

        _timerState = 0;
        _stateCurrent = stateNew;

        switch(_stateCurrent)
        {
            case eState.MNBW_MOVING_TOWARDS:
                {
                    FindAndIssueRandomDestination();
                    break;
                }

            case eState.MNBW_STANDING:
                {
                    if (_pOwnerBrain != null)
                    {
                        _pOwnerBrain.StopAllMovement(false);
                    }

                    if (_pOwnerActor._pMovementSystem != null)
                    {
                        // The looping witness move starts only once, on entry to standing.
                        _pOwnerActor._pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_NOMBALL_WITNESS, true, true);
                    }
                    break;
                }

            default:
                {
                    if (_pOwnerBrain != null)
                    {
                        _pOwnerBrain.StopAllMovement(false);
                    }
                    break;
                }
        }
    }

    private void UpdateUnset()
    {
        if (_pOwnerBrain == null)
        {
            return;
        }
        if (_pOwnerActor == null)
        {
            return;
        }

        SwitchToState(eState.MNBW_MOVING_TOWARDS);
    }

    /// <summary>
    /// Standing never ends on its own; only Finish in OnUpdate, a pause or a lost brain takes the
    /// behaviour out of it.
    /// </summary>
    private void UpdateStanding()
    {
        if (_pOwnerBrain == null || _pOwnerActor == null)
        {
            return;
        }

        if (ControllerNursery._pInstance != null)
        {
            _dirToDarkCrystal = (ControllerNursery._pInstance._pPosDarkCrystal - _pOwnerActor._pPosition).normalized;
            _dummyQuat.SetLookRotation(_dirToDarkCrystal, Vector3.up);

            // The turn is capped at _pAngVelDeg times deltaTime degrees per frame, so the nomball
            // swings toward the crystal gradually.
            _pOwnerActor._pRotation = Quaternion.RotateTowards(_pOwnerActor._pRotation,
                                                               _dummyQuat,
                                                               _pOwnerActorNomball._pActorDataNomball._pAngVelDeg * Time.deltaTime);
        }
    }

    private void UpdateMovingTowards()
    {
        if (_pOwnerBrain == null || _pOwnerActor == null)
        {
            SwitchToState(eState.MNBW_STANDING);
            return;
        }

        if (_pOwnerBrain._pIsAtCurrentDestination)
        {
            SwitchToState(eState.MNBW_STANDING);
            return;
        }
    }

    private void FindAndIssueRandomDestination()
    {
        if (ControllerNursery._pInstance != null)
        {
            // Witness positions come from the nursery; without one, the same plus or minus 4.5
            // square as in wandering is used.
            _currentDest = ControllerNursery._pInstance._pRandomWitnessPos;
        }
        else
        {
            _currentDest.Set(Random.Range(-4.5f, 4.5f), 0, Random.Range(-4.5f, 4.5f));
        }

        if (_pOwnerBrain != null)
        {
            _pOwnerBrain.IssueMoveOrder(_currentDest, 1);
        }
    }
}
