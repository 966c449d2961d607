/*
 * Pulses the Button's scale on a sine wave while it is interactable and lets it settle back to
 * normal size when it is not.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPulser : MonoBehaviour
{
	// -------------------------------------------------------------------------
	[SerializeField] private float _scaleAmount;
	[SerializeField] private float _pulseSpeed;

	// -------------------------------------------------------------------------
	private Button _button;

	private float _scalePulse;
	
	// -------------------------------------------------------------------------
	void Start()
	{
		_button = GetComponent< Button >();
	}

	// -------------------------------------------------------------------------
	void Update()
	{
		if( _button != null )
		{
			if( _button.IsInteractable() )
			{
				_scalePulse = Mathf.Repeat( _scalePulse + Time.deltaTime * _pulseSpeed, Mathf.PI * 2.0f );
			}
			else
			{
				_scalePulse = Mathf.MoveTowards( _scalePulse, 0.0f, Time.deltaTime * _pulseSpeed );
			}

			// With _scaleAmount 0.1 the scale swings between 0.9 and 1.1; a phase of 0 gives
			// exactly 1, which the non-interactable branch moves toward.
			float scale = Mathf.Sin( _scalePulse ) * _scaleAmount + 1;

			_button.transform.localScale = new Vector3( scale, scale, 1.0f );
		}
	}
}
