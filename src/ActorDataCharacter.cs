using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data of a character (creature, hero, nomball, fruit): how fast it walks and turns, plus the
/// registry of every character's logic, filled in Awake and emptied in OnDestroy.
/// </summary>
public class ActorDataCharacter : DorreVo.ActorDataBase
{
	private const float DEG_TO_RAD = 0.017453292f;

	private static List<ActorLogicCharacter> _actorLogicCharacters = new List<ActorLogicCharacter>();

	/// <summary>
	/// Turn rate in degrees per second.
	/// </summary>
	[SerializeField]
	protected float _angVel = 360.0f;

	/// <summary>
	/// Walking speed in units per second, before any level or spell scaling.
	/// </summary>
	[SerializeField]
	protected float _speedMaxBase = 1.5f;

	private ActorLogicCharacter _actorLogicCharacter;

	/// <summary>
	/// Every character, in play or pooled; entries that are not alive are skipped by their users.
	/// </summary>
	public static List<ActorLogicCharacter> _pListCharacters
	{
		get { return _actorLogicCharacters; }
	}

	public virtual float _pAngVelDeg
	{
		get { return _angVel; }
	}

	public virtual float _pAngVelRad
	{
		get { return _angVel * DEG_TO_RAD; }
	}

	public virtual float _pSpeedMax
	{
		get { return _speedMaxBase; }
	}

	protected override void Awake()
	{
		base.Awake();

		_actorLogicCharacter = GetComponent<ActorLogicCharacter>();

		if (_actorLogicCharacter != null && _actorLogicCharacters.Contains(_actorLogicCharacter) == false)
		{
			_actorLogicCharacters.Add(_actorLogicCharacter);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		_actorLogicCharacters.Remove(_actorLogicCharacter);
	}
}
