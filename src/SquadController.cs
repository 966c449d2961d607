/*
 * Keeps one scene instance that looks up SquadEnemy and SquadMonster on its own game object in
 * Awake and exposes them statically. The static accessors return null when no instance exists, and
 * FreeAllCharacters clears both squads through them.
 */
using UnityEngine;

public class SquadController : MonoBehaviour
{
	private static SquadController 	_instance;
	private SquadEnemy				_squadEnemy;
	private SquadMonster			_squadMonster;

    public static SquadEnemy	 	_pSquadEnemy	{ get { return _instance == null ? null : _instance._squadEnemy; } }
    public static SquadMonster		_pSquadMonster	{ get { return _instance == null ? null : _instance._squadMonster; } }

    void Awake ()
	{
		// Unlike GameBoard, the instance is not kept across scene loads. Later copies are
		// destroyed before any lookup.
		if( _instance == null )
		{
			_instance = this;
		}
		else
		{
			Destroy(gameObject);
			return;
		}
		
		_squadEnemy = GetComponent<SquadEnemy>();
        _squadMonster = GetComponent<SquadMonster>();
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Either squad may be absent, and each null squad is skipped.
    /// </summary>
    public static void FreeAllCharacters()
    {
        if (_pSquadEnemy != null)
        {
            _pSquadEnemy.ClearAllMembers(true);
        }
        if (_pSquadMonster != null)
        {
            _pSquadMonster.ClearAllMembers(true);
        }
    }
}
