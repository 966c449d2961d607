/*
 * Plays a one-shot sound from the group set in _soundGroup when an animation event calls
 * EventPlaySound.
 */
using UnityEngine;

public class AnimEventPlaySound : MonoBehaviour 
{

	public string _soundGroup;

	public void EventPlaySound()
	{
		if(string.IsNullOrEmpty(_soundGroup))
		{
			// An empty group is replaced with a default and stored, so later calls reuse it.
			_soundGroup = "GuiFtueBounce";
		}

		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX(_soundGroup);
		}
	}
}
