/*
 * Stores Om Nom's entertainment and miscellaneous ids and hands out a random one of each, and each
 * frame copies the level's highest monster index seen into the inherited monster index.
 */
using UnityEngine;

public class ActorDataOmNom : ActorDataMonster
{
    #region Constants


    #endregion

    #region Data

    

    [SerializeField] private int[] _entertainIds;

    [SerializeField] private int[] _miscIds;

    #endregion

    #region Getters and Setters
    public int _pRandomEntertainId
    {
        // For ints Range excludes its upper bound, so any index can be chosen; the array must not
        // be empty.
        get { return _entertainIds[UnityEngine.Random.Range(0, _entertainIds.Length)]; }
    }

    public int _pRandomMiscId
    {
        get { return _miscIds[UnityEngine.Random.Range(0, _miscIds.Length)]; }
    }

    #endregion

    #region From ActorDataMonster...
    private void Update()
    {
        _indexMonster = ControllerLevel._pHighestMonsterIndexSeen;
    }

    #endregion
}
