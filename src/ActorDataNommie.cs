/*
 * Holds a static registry of ActorLogicNommie components for every nommie and offers the same
 * queries as the monster version: id lookup, nearest distance, flat direction to the nearest,
 * nearest with id exclusions, everything within a range and the average live position. Awake
 * registers the sibling logic component once and OnDestroy unregisters it. ActorLogicMonster
 * derives from ActorLogicNommie, so monsters are found here as well as in their own registry.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Actor data nommie.
/// </summary>
public class ActorDataNommie : ActorDataCharacter
{
	/// <summary>
	/// Shared across all instances; queries skip null entries and dead actors.
	/// </summary>
	private static List<ActorLogicNommie> _actorLogicNommies = new List<ActorLogicNommie>();

	/// <summary>
	/// Protected so subclasses can set it; this class only exposes it through _pAnimSpeedDelta.
	/// </summary>
	protected float _animSpeedDelta;

	private ActorLogicNommie _actorLogicNommie;
	private ActorVisualNommie _actorVisNommie;
	private int _level;


	public static List<ActorLogicNommie> _pListNommies
	{
		get
		{
			return _actorLogicNommies;
		}
	}

	/// <summary>
	/// Delta between the actor's animation update time and the Unity time.
	/// </summary>
	public float _pAnimSpeedDelta
	{
		get
		{
			return _animSpeedDelta;
		}
	}

	/// <summary>
	/// Resets foundActor to null, then returns the first entry whose _pIdActor matches.
	/// </summary>
	public static bool FindActorLogicNommie(int idActor, ref ActorLogicNommie foundActor)
	{
		foundActor = null;

		if (_actorLogicNommies == null)
		{
			return(false);
		}

		if (_actorLogicNommies.Count == 0)
		{
			return(false);
		}

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}
			if (_actorLogicNommies[i]._pIdActor == idActor)
			{
				foundActor = _actorLogicNommies[i];
				return(true);
			}
		}

		return(false);
	}

	/// <summary>
	/// Squared distances avoid a square root per entry; float.MaxValue signals that no live nommie
	/// was found.
	/// </summary>
	public static float GetDistanceToNearestNommie(Vector3 pos)
	{
		float smallestDist = float.MaxValue;

		if (_actorLogicNommies == null)
		{
			return(smallestDist);
		}

		if (_actorLogicNommies.Count <= 0)
		{
			return(smallestDist);
		}

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}

			if (_actorLogicNommies[i]._pIsAlive == false)
			{
				continue;
			}

			float distSqr = (_actorLogicNommies[i]._pTargetPos - pos).sqrMagnitude;

			if (distSqr > smallestDist)
			{
				continue;
			}

			smallestDist = distSqr;
		}

		if (smallestDist != float.MaxValue)
		{
			return(Mathf.Sqrt(smallestDist));
		}

		return(smallestDist);
	}

	/// <summary>
	/// Distance is measured to _pTargetPos and direction taken from _pPosition. The y component is
	/// cleared before normalising, so the result lies in the horizontal plane or is zero.
	/// </summary>
	public static Vector3 GetFlatDirectionToNearestNommie(Vector3 pos)
	{
		Vector3 foundDir = Vector3.zero;

		float smallestDist = float.MaxValue;

		if (_actorLogicNommies == null)
		{
			return(foundDir);
		}

		if (_actorLogicNommies.Count <= 0)
		{
			return(foundDir);
		}

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}

			if (_actorLogicNommies[i]._pIsAlive == false)
			{
				continue;
			}

			float distSqr = (_actorLogicNommies[i]._pTargetPos - pos).sqrMagnitude;

			if (distSqr > smallestDist)
			{
				continue;
			}

			smallestDist = distSqr;

			foundDir = _actorLogicNommies[i]._pPosition - pos;
		}

		foundDir.y = 0.0f;

		return(foundDir.normalized);
	}

	/// <summary>
	/// exclusions holds actor ids to skip and may be null. Only strictly greater distances are
	/// skipped, so among ties the later entry is chosen.
	/// </summary>
	public static float GetNearestNommieToPos(Vector3 pos, out ActorLogicNommie actor, List<int> exclusions)
	{
		float smallestDist = float.MaxValue;

		actor = null;

		if (_actorLogicNommies == null)
		{
			return(smallestDist);
		}

		if (_actorLogicNommies.Count <= 0)
		{
			return(smallestDist);
		}

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}

			if (_actorLogicNommies[i]._pIsAlive == false)
			{
				continue;
			}

			if (exclusions != null)
			{
				if (exclusions.Contains(_actorLogicNommies[i]._pIdActor))
				{
					continue;
				}
			}

			float distSqr = (_actorLogicNommies[i]._pTargetPos - pos).sqrMagnitude;

			if (distSqr > smallestDist)
			{
				continue;
			}

			smallestDist = distSqr;

			actor = _actorLogicNommies[i];
		}

		if (smallestDist != float.MaxValue)
		{
			return(Mathf.Sqrt(smallestDist));
		}

		return(smallestDist);
	}

	/// <summary>
	/// With flatRange true, y is cleared on both points so height differences do not count. A
	/// nommie exactly at range is included.
	/// </summary>
	public static List<NommieInRange> GetAllNommiesWithinRange(Vector3 pos, float range, bool flatRange = true)
	{
		List<NommieInRange> foundNommies = new List<NommieInRange>();

		if (_actorLogicNommies == null)
		{
			return(foundNommies);
		}

		if (_actorLogicNommies.Count <= 0)
		{
			return(foundNommies);
		}

		// pos is a struct copy of the caller's vector, so clearing y here does not affect the
		// caller.
		if (flatRange)
		{
			pos.y = 0.0f;
		}

		Vector3 src = Vector3.zero;

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}

			if (_actorLogicNommies[i]._pIsAlive == false)
			{
				continue;
			}

			src = _actorLogicNommies[i]._pTargetPos;
			if (flatRange)
			{
				src.y = 0.0f;
			}

			float dist = (src - pos).magnitude;
			if (dist > range)
			{
				continue;
			}

			NommieInRange nir = new NommieInRange();
			nir._actorLogicNommie = _actorLogicNommies[i];
			nir._dist = dist;

			foundNommies.Add(nir);
		}

		return(foundNommies);
	}

	/// <summary>
	/// Sums positions and counts live entries. If every entry is null or dead, num stays zero and
	/// the zero vector is returned instead of dividing by zero.
	/// </summary>
	public static Vector3 GetAverageNommiePosition()
	{
		if (_actorLogicNommies == null)
		{
			return(Vector3.zero);
		}

		if (_actorLogicNommies.Count <= 0)
		{
			return(Vector3.zero);
		}

		Vector3 result = Vector3.zero;
		float num = 0.0f;

		for (int i = 0; i < _actorLogicNommies.Count; i++)
		{
			// Ignore any null entries.
			if (_actorLogicNommies[i] == null)
			{
				continue;
			}

			if (_actorLogicNommies[i]._pIsAlive == false)
			{
				continue;
			}

			result += _actorLogicNommies[i]._pPosition;
			num++;
		}

		if (num <= 0.0f)
		{
			return(Vector3.zero);
		}

		return(result / num);
	}

	/// <summary>
	/// GetComponent&lt;ActorLogicNommie&gt; also matches a derived ActorLogicMonster on the same
	/// object.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_actorLogicNommie = GetComponent<ActorLogicNommie>();
		_actorVisNommie = GetComponent<ActorVisualNommie>();

		if (_actorLogicNommies.Contains(_actorLogicNommie) == false)
		{
			_actorLogicNommies.Add(_actorLogicNommie);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		_actorLogicNommies.Remove(_actorLogicNommie);
	}
}

public class NommieInRange
{
	public ActorLogicNommie _actorLogicNommie;
	public float _dist;
}
