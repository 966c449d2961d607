using UnityEngine;
using System;

/// <summary>
/// Data container for inventory items. 
/// </summary>
// note this class does not extend monobehaviour as it is not a game object. 
public class NomballInventory {
	/// <summary>
	/// the index id number for the nomball (allows lookup to game data info)
	/// </summary>
	public int _indexNomBall;
	/// <summary>
	/// the amount of shards recieved for upgrading / evolving this nomball
	/// </summary>
	public int _shards = 0;
	/// <summary>
	/// The shards required for next level.
	/// </summary>
	public int _shardsForNextLevel = 0;
	/// <summary>
	/// the level indicator for the nomball. (0 = just hatched, does not equate to nomball egg or ballState).
	/// <para>
	/// see GameDefines.eNomballState enum. 
	/// </para>
	/// </summary>
	public int _level;

	/// <summary>
	/// this value is flipped on when you create a new nomball but the item has not been seen by the user.
	/// It is designed to drive the vacuuming sucker bubble
	/// </summary>
	public bool _seenInNursery;
	
	/// <summary>
	/// GEt only for state, 
	/// </summary>
	/// <value>The state of the p nomball.</value>
	public GameDefines.eNomballState _pNomballState { get { if(_level > 3) { return GameDefines.eNomballState.ADULT; } return (GameDefines.eNomballState)_level; }}
	/// <summary>
	/// link to the gamedata object for the ball,
	/// has data showing max levels/shards etc
	/// </summary>
	public Nomball _data;
	/// <summary>
	/// the birthday of the nomball (used for age dependant progression method 
	/// </summary>
	public DateTime _dateTimeBirth;

	public ActorLogicNomball _actorNomball;

	/// <summary>
	/// returns true when progression is complete. No shards are consumed to perform evolve
	/// shards are designed to be banked for progression to "next level", which happens when you 
	/// are the HATCHERY ball state. 
	/// </summary>
	public bool _pReadyForUpgrade {
		get {
			switch(_level) {
			// Level 0 evolves by time alone: ready once the seconds since birth reach
			// _pTimeAsBall. Higher levels depend only on shards.
			case 0:
				if(_data == null) { return false; }
				_dummyTimeSpan = PrinoLix.InternetTime._pFallbackNow - _dateTimeBirth;
				return _dummyTimeSpan.TotalSeconds >= _data._pTimeAsBall;
			default:
				return _shards >= _shardsForNextLevel;
			}
		}
	}

	/// <summary>
	/// How much time remains until the progress reaches 100%. (for progress = egg to nomball, or nomball to adult)
	/// </summary>
	/// <value>The time till evolve.</value>
	public TimeSpan _pTimeTillEvolve {
		get {
			switch(_level) {
			case 0: // time based
				if(_pReadyForUpgrade == true || _data == null) { return new TimeSpan(); }
				// The hatch time is truncated to whole seconds. For example, with _pTimeAsBall
				// 3600 and 1000 s elapsed, 2600 s remain.
				return new TimeSpan(0, 0, (int)_data._pTimeAsBall) - (PrinoLix.InternetTime._pFallbackNow - _dateTimeBirth);
			default: // nomball to adult - not age dependant, it is shard dependant. (so no time, as this is never recalculated, if an egg nomball is an an adultstate, it is only when the instance is recreated from data.
				return new TimeSpan();
			}
		}
	}
	/// <summary>
	/// returns a float conttining the progress normailsed (0 - 1)
	/// </summary>
	public float _pUpgradeProgressNormalised {
		get {
			if(_data == null) { return 0.0f; }
			switch(_level) {
			case 0:
				// Example: 900 s elapsed of a 3600 s hatch gives 0.25.
				_dummyTimeSpan = PrinoLix.InternetTime._pFallbackNow - _dateTimeBirth;
				if(_dummyTimeSpan.TotalSeconds >= _data._pTimeAsBall) { return 1.0f; }
				return Mathf.Clamp01((float)_dummyTimeSpan.TotalSeconds / _data._pTimeAsBall);
			default:
				if(_shards >= _shardsForNextLevel) { return 1.0f; }
				// Example: 6 shards of 8 required gives 0.75.
				return Mathf.Clamp01((float)_shards / _shardsForNextLevel);
			}
		}
	}
	
	/// <summary>
	/// this function raises the level - and performs any banking neccessary. (i.e. consumes shards) 
	/// </summary>
	public void Upgrade() {
		if(_pReadyForUpgrade == false) { return; }
		
		// Only the requirement is consumed and any surplus carries over. For example, 12 shards
		// with 8 required leaves 4.
		if(_level != 0) { // no cost fot first evolution.
			_shards -= _shardsForNextLevel;
		}
		_level++;

		// Recalculated after the level increments, so the new requirement is for the level just
		// reached.
		AnalyticsManager.OnNomballLevelUp(_data, _level);
		// set the amount for doing this update.
		_shardsForNextLevel = CalculateShardsForNextLevel();
	}
	
	

	/// <summary>
	/// This does not return a time, but it returns the amout of gems required to finish the progression. 
	/// It is a linier calculated version of the CalculateTimeReducedFromGemCost function from game controller;
	/// </summary>
	public double CalculateCostToFinishUpgradeProgress() {
		if(_data == null) { return 0.0; }
		if(_pReadyForUpgrade == true) { return 0.0; }
		// Seven gems per hour of hatch time, scaled by the remaining progress and raised to at
		// least the minimum. For example, a 7200 s hatch that is half done costs max(0.5 × 14,
		// min) = 7 when min ≤ 7.
		return (ulong)Mathf.Max((1.0f - _pUpgradeProgressNormalised) * (Mathf.RoundToInt(_data._pTimeAsBall / 60.0f / 60.0f * 7.0f)), GameData._pInstance._pNurtureHatchCostMin);
	}

	/// <summary>
	/// String method that does certain progression. As this method needs to be able to be charged for, it 
	/// is extended to produce a cleaneer way to initiage such a change, (should not be touched by scripts) 
	/// use CallReduceUpgradeTimeByGems
	/// </summary>
	public void FinishUpgradeProgress() {
		if(_data == null) { return; }
		switch(_level) {
		case 0:
			// Moving the birth time back 100 days makes any _pTimeAsBall up to 100 days count as
			// elapsed.
			_dateTimeBirth = PrinoLix.InternetTime._pFallbackNow - new TimeSpan(100, 0, 0, 0);
			break;
		default:
			// Sets shards to exactly the requirement, so the next Upgrade leaves 0.
			_shards = _shardsForNextLevel;
			break;
		}
	}
	
	/// <summary>
	/// Calculates the shards for next level
	/// </summary>
	/// <returns>The shards for next level.</returns>
	public int CalculateShardsForNextLevel() {
		// Returns a fixed 5 when no game data is linked.
		if(_data == null) { return 5; }
		// Levels 0 and 1 share a requirement. For example, with base 3 and multiplier 2: levels 0
		// and 1 need 5, and level 2 needs 7.
		int level = Mathf.Max(_level, 1);
		return _data._pShardUpgradeBase + _data._pShardUpgradeMultiplier * level;
	}
	
	#region PRIVATE TEMP VARS FOR PREVENTING GARBAGE BUILD UP CREATION
	/// <summary>
	/// SPEED UPDATE STORAGE POINTS
	/// </summary>
	private TimeSpan _dummyTimeSpan;
	#endregion PRIVATE TEMP VARS FOR PREVENTING GARBAGE BUILD UP CREATION
}
