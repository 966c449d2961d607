/*
 * Drives a nomball actor: in ball form (level 0 or below) it accelerates along its forward vector
 * until it reaches the brain's destination, while evolved nomballs use the base movement, and in
 * both forms orientation turns toward the destination. Level changes go through SetNomBallLevel,
 * which updates the visual, the IS_BALL flag and the nursery screen. Status properties read and
 * write flags stored on the sibling ActorDataNomball, and collision resolution walks the registry
 * that component keeps, nudging lower-ranked nomballs aside. NomballInRange is the result record
 * returned by range queries on that registry.
 */
using UnityEngine;
using System;

public class NomballInRange
{
    public ActorLogicNomball _actorLogicNomball;
    public float             _dist;
}

/// <summary>
/// Both siblings are required because Awake fetches them with GetComponent and the properties below
/// dereference the data component without null checks.
/// </summary>
[RequireComponent (typeof (ActorVisualNomball))]
[RequireComponent (typeof (ActorDataNomball))]
public class ActorLogicNomball : ActorLogicNommie
{
    #region Constants



    private const float DEBUG_SPHERE_RADIUS = 0.25f;
    private const float DEBUG_ARROW_LENGTH = 5f;

    private const string DEBUG_LOG_PREFIX = "ActorLogicNomball - ";

    private const float COS_SIMILAR_FORWARDS = 0.866f;      // cos(0.5 radians)
    private const float DIST_CHAR_AVOIDANCE_NOMBALL = 0.5f;
    private const float SPEED_COLLISION_RESOLVE = 1.0f;



    #endregion

    #region Data



    protected                  ActorDataNomball     _actorDataNomball;      // cache for inherited data
    protected                  ActorVisualNomball   _actorVisNomball;       // cache for inherited data



    private                    int                  _level;
    private                    int                  _indexFromNomballDataList;

    /// <summary>
    /// Speed carried between frames so ball-form movement builds up instead of jumping to full
    /// speed; reset to zero on initialise and on reaching a destination.
    /// </summary>
    private                    float                _speedPrev;



    #endregion

    #region Getters and Setters

    public override bool _pIsTargetable 
    {
        get { return false; }
    }

    public ActorDataNomball _pActorDataNomball
    {
        get { return _actorDataNomball; }
    }

    public bool _pIsBall
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_BALL); }
    }

    public bool _pIsEvolving
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_EVOLVING); }
        set { _actorDataNomball.SetFlagNomball(eNomballFlags.IS_EVOLVING, value); }
    }

    public bool _pIsArriving
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_ARRIVING); }
        set { _actorDataNomball.SetFlagNomball(eNomballFlags.IS_ARRIVING, value); }
    }

    #endregion

    #region Core Logic...

    public int _pLevel
    {
        get { return _level; }
    }

    /// <summary>
    /// Position in the nomball data list; ResolveOurCharacterCollisions uses it to break ties
    /// between nomballs of equal level.
    /// </summary>
    public int _pIndexNomball
    {
        get { return _indexFromNomballDataList; }
        set { _indexFromNomballDataList = value; }
    }

    #endregion

    #region From ActorLogicNommie...



    protected override void Awake()
    {
        base.Awake();

        _actorVisNomball = GetComponent<ActorVisualNomball>();
        _actorDataNomball = GetComponent<ActorDataNomball>();
    }

    protected override void Start()
    {
        base.Start();

        StopAllMovement();      // sometimes the map dictates where hard coded placed noms 'start'.
    }

    /// <summary>
    /// Skips the base update entirely while _pShouldUpdateLogic is false.
    /// </summary>
    protected override void Update()
    {
        if (_pShouldUpdateLogic == false)
        {
            return;
        }

        base.Update();
    }

    public override void InitialiseActor()
    {
        base.InitialiseActor();

        _speedPrev = 0.0f;
    }

    /// <summary>
    /// Level 0 or below means ball form: the visual switches to its ball animator and IS_BALL is
    /// set; any higher level clears IS_BALL.
    /// </summary>
    public void SetNomBallLevel(int level)
    {
        _level = level;

        _actorVisNomball.SetNomballLevel(_level);

        _actorDataNomball.SetFlagNomball(eNomballFlags.IS_BALL, (_level <= 0));

        // The nursery screen may not exist, so it is told about the upgrade only when its instance
        // is present.
        if (ScreenNursery._pInstance != null)
        {
            ScreenNursery._pInstance.OnNomBallUpgraded(_pIdActor);
        }
    }


    protected override void UpdateMovement()
    {
        // Yields to a movement system that has taken over movement, and does nothing without a
        // brain.
        if (_pMovementSystem != null && _pMovementSystem._pMoveControllingMovement == true)
        {
            return;
        }

        if (_pBrain == null)
        {
            return;
        }

        // Only ball form uses the acceleration model below.
        if (_pIsBall == false)
        {
            base.UpdateMovement();
            return;
        }

        if (_pBrain._pIsAtCurrentDestination == true)
        {
            // Resetting speed on arrival makes the next leg start from rest.
            _speedPrev = 0.0f;		// v = u + at
            ResolveOurCharacterCollisions();
            return;
        }

        // Speed rises by acceleration times frame time without passing the cap: from 0, with
        // acceleration 4, cap 6 and a 0.25 s frame, speed becomes 1 and the nomball moves 0.25
        // along its forward vector, so orientation does the steering.
        float speed = Mathf.MoveTowards(_speedPrev, _pActorDataCharacter._pSpeedMax, _pActorDataNomball._pAccelleration * Time.deltaTime);
        _pPosition = _pPosition + (_pForward * speed * Time.deltaTime);
        _speedPrev = speed;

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

        if (_pBrain._pIsAtCurrentDestination == false)
        {
            // Turns toward the destination at _pAngVelDeg degrees per second; a zero offset is
            // skipped because a look rotation needs a non-zero direction.
            _dummyVec1 = _pBrain._pDestinationPos - _pPosition;
            if (_dummyVec1 != Vector3.zero)
            {
                _scratchLookRotation.SetLookRotation(_dummyVec1.normalized, Vector3.up);
                _pRotation = Quaternion.RotateTowards(_pRotation, _scratchLookRotation, _pActorDataCharacter._pAngVelDeg * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Only other nomballs of lower level, or of equal level and lower index, are pushed, so within
    /// any pair only the higher-ranked one moves the other; this nomball never pushes itself,
    /// because its own level and index are not lower than themselves.
    /// </summary>
    protected override void ResolveOurCharacterCollisions()
    {
        if (_pIsDead == true)
        {
            return;
        }

        for (int a = 0; a < ActorDataNomball._pListNomballs.Count; ++a)
        {
            if (ActorDataNomball._pListNomballs[a] == null)
            {
                continue;
            }

            ActorLogicNomball actorNomball = ActorDataNomball._pListNomballs[a];

            if (actorNomball._pIsDead == true)
            {
                continue;
            }

            bool makeWay = false;

            if (actorNomball._pIsEvolving == true)
            {
                makeWay = false;	// if this nom is being hidden by nomball parent, do not bother avoiding.
            }
            else if (actorNomball._pLevel < _pLevel)
            {
                makeWay = true;
            }
            else if (actorNomball._pLevel == _pLevel && actorNomball._pIndexNomball < _pIndexNomball)
            {
                makeWay = true;
            }

            if (makeWay == true)
            {
                Vector3 dirToOther = actorNomball._pPosition - _pPosition;

                // Only nomballs closer than DIST_CHAR_AVOIDANCE_NOMBALL are pushed.
                if (dirToOther.magnitude < DIST_CHAR_AVOIDANCE_NOMBALL)
                {
                    if (Vector3.Dot(_pForward, actorNomball._pForward) <= COS_SIMILAR_FORWARDS)
                    {
                        if (Vector3.Dot(dirToOther, -actorNomball._pForward) <= COS_SIMILAR_FORWARDS)
                        {   // They and Us *not similar*, traveling in opposite directions.
                            dirToOther += actorNomball._pForward;    // Offset in direction they're facing (to pass them).
                        }
                        // Else... Going in (roughly) the same direction already. Do NOT Stop Or Adjust.
                    }
                    // Else ... Roughly the same direction that we are facing. Do NOT Stop or Adjust.

                    dirToOther.y = 0.0f;
                    // The push is flattened and normalised, so the other nomball moves
                    // SPEED_COLLISION_RESOLVE units per second horizontally away from this one,
                    // bent toward its own facing when the offset above was added; a zero offset
                    // normalises to zero and pushes nothing.
                    dirToOther.Normalize();
                    actorNomball._pPosition = actorNomball._pPosition + (dirToOther * (SPEED_COLLISION_RESOLVE * Time.deltaTime));
                }
            }
        }
    }

    #endregion
}
