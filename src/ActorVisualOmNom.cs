using UnityEngine;

/// <summary>
/// The hero's look: a monster's, plus the hat it wears (one object per hat, in the order of the
/// hats' types).
/// </summary>
public class ActorVisualOmNom : ActorVisualMonster
{
	[SerializeField]
	private GameObject[] _hatObjects = null;

	private int _hatIndex = -1;

	public void SetHat(int index)
	{
		_hatIndex = index;
		RefreshHats();
	}

	public void RemoveHat()
	{
		_hatIndex = -1;
		RefreshHats();
	}

	private void RefreshHats()
	{
		if (_hatObjects == null)
		{
			return;
		}

		for (int i = 0; i < _hatObjects.Length; i++)
		{
			if (_hatObjects[i] != null && _hatObjects[i].activeSelf != (i == _hatIndex))
			{
				_hatObjects[i].SetActive(i == _hatIndex);
			}
		}
	}
}
