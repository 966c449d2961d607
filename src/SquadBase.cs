using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A squad: the characters of one side that are in play. Members that die, leave play or are
/// destroyed drop out by themselves.
/// </summary>
public class SquadBase<T> : MonoBehaviour where T : ActorLogicCharacter
{
	[SerializeField]
	private int _maxMembers = 50;

	private readonly List<T> _members = new List<T>();

	public int _pNumMembers
	{
		get
		{
			PruneMembers();
			return _members.Count;
		}
	}

	public List<T> _pMembers
	{
		get
		{
			PruneMembers();
			return _members;
		}
	}

	public bool CanMemberBeAddedToThisSquad(T member)
	{
		if (member == null || member._pIsInUse == false)
		{
			return false;
		}

		PruneMembers();

		return _members.Contains(member) || _members.Count < _maxMembers;
	}

	public void AddMember(T member)
	{
		if (CanMemberBeAddedToThisSquad(member) && _members.Contains(member) == false)
		{
			_members.Add(member);
		}
	}

	/// <summary>
	/// Empties the squad; with returnToPool its members also leave play.
	/// </summary>
	public void ClearAllMembers(bool returnToPool)
	{
		List<T> members = new List<T>(_members);
		_members.Clear();

		if (returnToPool == false)
		{
			return;
		}

		for (int i = 0; i < members.Count; i++)
		{
			if (members[i] != null)
			{
				members[i].ReturnActor();
			}
		}
	}

	private void Update()
	{
		PruneMembers();
	}

	private void PruneMembers()
	{
		_members.RemoveAll(m => m == null || m._pIsInUse == false);
	}
}
