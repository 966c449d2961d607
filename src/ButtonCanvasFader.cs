/*
 * Fades a CanvasGroup on the same object toward full alpha while its Button is interactable and
 * toward the button's disabled-colour alpha otherwise, adding the CanvasGroup if it is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonCanvasFader : MonoBehaviour
{
	// -------------------------------------------------------------------------
	private Button _btnParent;
	private CanvasGroup _canvasGroup;

	private float _alpha;

	// -------------------------------------------------------------------------
	void Start()
	{
		_btnParent = GetComponent< Button >();
		_canvasGroup = GetComponent< CanvasGroup >();

		if( _canvasGroup == null )
		{
			_canvasGroup = gameObject.AddComponent< CanvasGroup >();
		}

		if( _btnParent != null )
		{
			_alpha = ( _btnParent.interactable ) ? 1.0f : _btnParent.colors.disabledColor.a;
		}
		
		if( _canvasGroup != null )
		{
			_canvasGroup.alpha = _alpha;
		}
	}

	// -------------------------------------------------------------------------
	void Update()
	{
		if( _btnParent != null && _canvasGroup != null )
		{
			float alphaTarget = ( _btnParent.interactable ) ? 1.0f : _btnParent.colors.disabledColor.a;

			// Moves at most 8 alpha units per second: fading from 1 to a disabled alpha of 0.5
			// takes 0.5 / 8 = 0.0625 s.
			_alpha = Mathf.MoveTowards( _alpha, alphaTarget, Time.deltaTime * 8.0f );

			if( _canvasGroup.alpha != _alpha )
			{
				_canvasGroup.alpha = _alpha;
			}
		}
	}
}
