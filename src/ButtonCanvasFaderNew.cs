/*
 * Dims its own button through a canvas group, using full alpha while the button is interactable
 * and _disabledAlpha otherwise, checked every frame. Start adds a canvas group if there is none.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonCanvasFaderNew : MonoBehaviour 
{
	public float _disabledAlpha = 0.5f;
	private Button _btnParent;
	private CanvasGroup _canvasGroup;

	private void Start()
	{
		_btnParent = GetComponent<Button>();
		_canvasGroup = GetComponent<CanvasGroup>();
		if (_canvasGroup == null)
		{
			_canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
	}

	private void Update()
	{
		if (_btnParent != null && _canvasGroup != null)
		{
			float alpha = _btnParent.interactable ? 1.0f : _disabledAlpha;
			if (_canvasGroup.alpha != alpha)
			{
				_canvasGroup.alpha = alpha;
			}
		}
	}
}
