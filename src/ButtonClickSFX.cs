/*
 * Plays a one-shot sound from the serialized effect group each time the Button on this object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClickSFX : MonoBehaviour
{
	// -------------------------------------------------------------------------
	private const string DEBUG_LOG_PREFIX = "[ButtonClickSFX] ";
	
	[SerializeField] private string _soundEffectGroup;

	private Button _button;

	// -------------------------------------------------------------------------
	private void Awake()
	{
		_button = GetComponent<Button>();

		if( _button != null )
		{
			_button.onClick.AddListener
			(
				() =>
				{
					// The click stays silent when no SoundFacade exists, instead of failing on a
					// missing instance.
					if( SoundFacade._pExists )
					{
						SoundFacade._pInstance.PlayOneShotSFX( _soundEffectGroup, 0.0f, null, null, "SoundSpawnBehaviourBase" );
					}
				}
			);
		}
	}
}
