/*
 * Keeps a static registry of nomball logic components and answers queries over it, and holds
 * per-nomball data: acceleration, a maximum speed that rises while witnessing, and a bit set of
 * nomball flags. Awake adds this object's ActorLogicNomball to the shared list and OnDestroy
 * removes it, so queries see only nomballs whose data component has woken and not yet been
 * destroyed. Each query walks the list and skips null entries, and every query but the id lookup
 * also skips nomballs that are not alive. ActorLogicNomball reads and writes the flags through
 * CheckFlagNomball and SetFlagNomball, and uses the list for its collision pushing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActorDataNomball : ActorDataNommie
{
    #region Constants



    #endregion

    #region Data



    /// <summary>
    /// Static, so one list is shared by every nomball in the running program; it holds the logic
    /// components, not these data components, and an entry leaves only when its owner's OnDestroy
    /// removes it.
    /// </summary>
    private static List<ActorLogicNomball>      _actorLogicNomballs = new List<ActorLogicNomball>();



    /// <summary>
    /// Rate, in speed units per second, at which a ball-form nomball's speed climbs toward
    /// _pSpeedMax in ActorLogicNomball.UpdateMovement.
    /// </summary>
    [SerializeField] protected float            _accel;

    /// <summary>
    /// Bit set of eNomballFlags, read and written only through the flag functions below; it starts
    /// at zero, so every flag begins cleared.
    /// </summary>
    private eNomballFlags                       _flagsNomball;



    private ActorLogicNomball                   _actorLogicNomball;      // cache component.
    private ActorVisualNomball                  _actorVisNomball;       // cache component.



    #endregion

    #region Getters and Setters

    public static List<ActorLogicNomball> _pListNomballs
    {
        get { return _actorLogicNomballs; }
    }

    /// <summary>
    /// While IS_WITNESSING is set the cap is three times the base, so a base of 2 gives 6;
    /// otherwise the base is returned unchanged.
    /// </summary>
    public override float _pSpeedMax
    {
        get
        {
            if (CheckFlagNomball(eNomballFlags.IS_WITNESSING) == true)
            {
                return _speedMaxBase * 3f;
            }

            return _speedMaxBase;
        }
    }

    public float _pAccelleration
    {
        get { return _accel; }

    }

    #endregion

    #region Core Logic...

    /// <summary>
    /// This is hacked in here. Bad OOP (as all useful Unity static functions should be).
    /// </summary>
    public static bool FindActorLogicNomball(int idActor, ref ActorLogicNomball foundActor)
    {
        // Cleared first so the caller sees null whenever false is returned; on success the first
        // entry whose id matches is handed back, with no check that it is alive.
        foundActor = null;

        if (_actorLogicNomballs == null)
        {
            return false;
        }

        if (_actorLogicNomballs.Count == 0)
        {
            return false;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIdActor == idActor)
            {
                foundActor = _actorLogicNomballs[a];
                return true;
            }
        }

        return false;
    }

    public static float GetDistanceToNearestNomball(Vector3 pos)
    {
        // Holds the best squared distance during the loop and becomes a real distance only at the
        // end; float.MaxValue comes back unchanged when no alive nomball exists.
        float returnDist = float.MaxValue;

        if (_actorLogicNomballs == null)
        {
            return returnDist;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return returnDist;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }
            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            // Distance is measured to each nomball's _pTargetPos, not its _pPosition.
            float sqrMagToPos = (_actorLogicNomballs[a]._pTargetPos - pos).sqrMagnitude;

            // Strict comparison, so on a tie the later entry in the list wins.
            if (sqrMagToPos > returnDist)
            {
                continue;
            }

            returnDist = sqrMagToPos;
        }

        // Inefficent. Should use a different search so we don't have to run sqrMagnitude twice (once to find, second time to convert to actual magnitude).
        if (returnDist != float.MaxValue)
        {
            // The guard keeps float.MaxValue as the none-found marker instead of taking its square
            // root.
            returnDist = Mathf.Sqrt(returnDist);
        }

        return returnDist;
    }

    /// <summary>
    /// Picks the nearest alive nomball by squared distance to its _pTargetPos but builds the
    /// direction from its _pPosition; returns Vector3.zero when none is alive.
    /// </summary>
    public static Vector3 GetFlatDirectionToNearestNomball(Vector3 pos)
    {
        Vector3 returnDir = Vector3.zero;
        float dist = float.MaxValue;

        if (_actorLogicNomballs == null)
        {
            return returnDir;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return returnDir;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }
            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            float sqrMagToPos = (_actorLogicNomballs[a]._pTargetPos - pos).sqrMagnitude;

            if (sqrMagToPos > dist)
            {
                continue;
            }

            dist = sqrMagToPos;

            returnDir = _actorLogicNomballs[a]._pPosition - pos;
        }

        // Flattened before normalising: an offset of (3,10,4) becomes (3,0,4) and then
        // (0.6,0,0.8), while a nomball straight above or below pos gives a zero vector, which
        // normalises to zero.
        returnDir.y = 0f;

        return returnDir.normalized;
    }

    /// <summary>
    /// Same search as GetDistanceToNearestNomball, but it also returns the winner through actor
    /// (null if none) and skips any nomball whose id is in exclusions; a null exclusions list
    /// excludes nothing.
    /// </summary>
    public static float GetNearestNomballToPos(Vector3 pos, out ActorLogicNomball actor, List<int> exclusions)
    {
        float returnDist = float.MaxValue;

        actor = null;

        if (_actorLogicNomballs == null)
        {
            return returnDist;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return returnDist;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }
            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            // If the Id of the actors matches this exceptions list, then we skip.
            if (exclusions != null && exclusions.Contains(_actorLogicNomballs[a]._pIdActor) == true)
            {
                continue;
            }

            float sqrMagToPos = (_actorLogicNomballs[a]._pTargetPos - pos).sqrMagnitude;

            if (sqrMagToPos > returnDist)
            {
                continue;
            }

            returnDist = sqrMagToPos;
            actor = _actorLogicNomballs[a];
        }

        // Inefficent. Should use a different search so we don't have to run sqrMagnitude twice (once to find, second time to convert to actual magnitude).
        if (returnDist != float.MaxValue)
        {
            returnDist = Mathf.Sqrt(returnDist);
        }

        return returnDist;
    }

    /// <summary>
    /// Returns a new list on every call, never null; each alive nomball within range, inclusive, is
    /// added in registry order with its distance, unsorted.
    /// </summary>
    public static List<NomballInRange> GetAllNomballsWithinRange(Vector3 pos, float range, bool flatRange = true)
    {
        List<NomballInRange> returnList = new List<NomballInRange>();

        if (_actorLogicNomballs == null)
        {
            return returnList;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return returnList;
        }

        // pos is a value copy, so zeroing its height does not touch the caller's vector; with
        // flatRange, pos (0,5,0) and a nomball at (3,0,4) are 5 apart and fall inside a range of
        // 5.
        if (flatRange)
        {
            pos.y = 0.0f;
        }

        Vector3 posNom = Vector3.zero;

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            posNom = _actorLogicNomballs[a]._pTargetPos;

            if (flatRange)
            {
                posNom.y = 0.0f;
            }

            float distToNom = (posNom - pos).magnitude;     // sqr-mag would fail for flatRange case.

            if (distToNom > range)
            {
                continue;
            }

            NomballInRange nomInfo = new NomballInRange();
            nomInfo._actorLogicNomball = _actorLogicNomballs[a];
            nomInfo._dist = distToNom;

            returnList.Add(nomInfo);	// an extic, yes. more expensive than an array. but.
        }

        return returnList;
    }

    /// <summary>
    /// Averages the _pPosition of alive nomballs; returns Vector3.zero when there are none.
    /// </summary>
    public static Vector3 GetAverageNomballPosition()
    {
        if (_actorLogicNomballs == null)
        {
            return Vector3.zero;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return Vector3.zero;
        }

        Vector3 returnPos = Vector3.zero;
        float countNom = 0.0f;

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            returnPos += _actorLogicNomballs[a]._pPosition;
            ++countNom;
        }

        if (countNom <= 0.0f)
        {
            return Vector3.zero;
        }

        // Height is dropped before dividing: alive nomballs at (0,0,0) and (4,2,2) sum to (4,2,2),
        // flatten to (4,0,2) and average to (2,0,1).
        returnPos.y = 0.0f;

        return returnPos / countNom;
    }

    // 2018-06-01			THIS DOES NOT TAKE INTO ACCOUNT THE EAT CONE. See SearcherNomball::CheckForEatables.
    public static bool AreAllNomballsInView()
    {
        // A missing or empty registry counts as all in view; dead and null entries are ignored,
        // and the first alive nomball outside the partial camera view ends the search with false.
        if (_actorLogicNomballs == null)
        {
            return true;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return true;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsInCameraViewPart == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True as soon as one alive nomball has IS_ARRIVING set; false for a missing or empty
    /// registry.
    /// </summary>
    public static bool AreAnyNomballsArriving()
    {
        if (_actorLogicNomballs == null)
        {
            return false;
        }

        if (_actorLogicNomballs.Count <= 0)
        {
            return false;
        }

        for (int a = 0; a < _actorLogicNomballs.Count; ++a)
        {
            if (_actorLogicNomballs[a] == null)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsAlive == false)
            {
                continue;
            }

            if (_actorLogicNomballs[a]._pIsArriving == true)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region From ActorDataNommie...



    protected override void Awake()
    {
        base.Awake();

        // We can now reasonably cache components that will be on all nomballs.
        _actorLogicNomball = GetComponent<ActorLogicNomball>();
        _actorVisNomball = GetComponent<ActorVisualNomball>();

        // The Contains guard keeps the list free of duplicates; the stored reference is the cached
        // logic component, which is the same reference OnDestroy later removes.
        if (_actorLogicNomballs.Contains(_actorLogicNomball) == false)
        {
            _actorLogicNomballs.Add(_actorLogicNomball);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // List.Remove drops only the first matching entry and does nothing if the entry is absent.
        _actorLogicNomballs.Remove(_actorLogicNomball);
    }
    #endregion

    #region Flag Functions...

    /// <summary>
    /// True when any bit of flag is set in _flagsNomball.
    /// </summary>
    public bool CheckFlagNomball(eNomballFlags flag)
    {
        return ((_flagsNomball & flag) != 0);
    }

    /// <summary>
    /// Toggles only when the current state differs from set, so for a single-bit flag the XOR lands
    /// on the requested value, and repeating a call with the same value changes nothing.
    /// </summary>
    public void SetFlagNomball(eNomballFlags flag, bool set)
    {
        if (CheckFlagNomball(flag) != set)
        {
            ToggleFlagNomball(flag);
        }
    }

    /// <summary>
    /// Virtual so subclasses can extend it; here every nomball flag goes back to zero.
    /// </summary>
    public virtual void ClearFlagsNomball()
    {
        _flagsNomball = (eNomballFlags)0;
    }

    private void ToggleFlagNomball(eNomballFlags flag)
    {
        _flagsNomball = _flagsNomball ^ flag;
    }
    #endregion
}
