/*
 * Squashes this strip vertically to 75% on tablets and keeps full size otherwise, reapplying the
 * scale every frame from the flag read in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScaleableBottomStrip : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "[UIScaleableBottomStrip] ";
	private const float TABLET_SCALE = 0.75f;

	[SerializeField]
	private bool _isTablet;

	RectTransform rt;

	private void Awake()
	{
		rt = GetComponent<RectTransform>();

		_isTablet = DeviceInfoFacade._pIsTablet;
	}
	private void Update()
	{
		if(rt != null)
		{
			if (_isTablet)
			{
				rt.localScale = new Vector3(1.0f, TABLET_SCALE, 1.0f);
			}
			else
			{
				rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			}
		}
	}
}
