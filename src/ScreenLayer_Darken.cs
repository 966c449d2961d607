using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overlay that darkens everything under it, opened over a popup while the tutorial hand (FtueWatchAdsHand) points
/// at the one button the player should press. The UI elements it is told to ignore stay uncovered: the layer cuts
/// a hole over each of them, kept on the element every frame, until they are unignored.
/// </summary>
public class ScreenLayer_Darken : ScreenBaseProject
{
	private const string DEBUG_LOG_PREFIX = "[ScreenLayer_Darken] ";

	private static ScreenLayer_Darken _instance;

	public static ScreenLayer_Darken _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private CanvasGroup _canvasGroup = null;
	// Template of the hole cut over an ignored element; copied once per element.
	[SerializeField]
	private RectTransform _holeTemplate = null;
	[SerializeField]
	private FtueWatchAdsHand _ftueWatchAdsHand = null;

	private readonly List<GameObject> _ignoredElements = new List<GameObject>();
	private readonly Dictionary<GameObject, RectTransform> _holes = new Dictionary<GameObject, RectTransform>();

	private float _screenAlpha;

	/// <summary>The pointing hand of the overlay.</summary>
	public FtueWatchAdsHand _pFtueWatchAdsHand
	{
		get
		{
			if (_ftueWatchAdsHand == null)
			{
				_ftueWatchAdsHand = GetComponentInChildren<FtueWatchAdsHand>(true);
			}
			return _ftueWatchAdsHand;
		}
	}

	#region Lifecycle

	protected override void Awake()
	{
		base.Awake();
		_instance = this;

		if (_holeTemplate != null)
		{
			_holeTemplate.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_screenAlpha = 0.0f;
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0.0f;
		}

		UpdateHoles();
	}

	protected override void Update()
	{
		base.Update();

		// Fades in at four alpha per second, a quarter of a second to full darkness.
		_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}

		UpdateHoles();
	}

	/// <summary>The overlay only closes through the popup that opened it; the back button goes to that popup.</summary>
	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
	}

	#endregion

	#region Ignored elements

	/// <summary>Leaves the element uncovered (and tappable) while the overlay shows.</summary>
	public static void IgnoreUIElement(GameObject element)
	{
		if (_instance == null || element == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "IgnoreUIElement: " + (_instance == null ? "no overlay" : "no element"));
			return;
		}

		if (!_instance._ignoredElements.Contains(element))
		{
			_instance._ignoredElements.Add(element);
		}
		_instance.UpdateHoles();
	}

	/// <summary>Covers the element again.</summary>
	public static void UnignoreUIElement(GameObject element)
	{
		if (_instance == null || element == null)
		{
			return;
		}

		_instance._ignoredElements.Remove(element);
		_instance.UpdateHoles();
	}

	/// <summary>One hole over each ignored element that is still there, following it; holes of the others go.</summary>
	private void UpdateHoles()
	{
		_ignoredElements.RemoveAll(element => element == null);

		List<GameObject> stale = null;
		foreach (KeyValuePair<GameObject, RectTransform> pair in _holes)
		{
			if (pair.Key == null || !_ignoredElements.Contains(pair.Key))
			{
				(stale ?? (stale = new List<GameObject>())).Add(pair.Key);
			}
		}

		if (stale != null)
		{
			foreach (GameObject element in stale)
			{
				if (_holes[element] != null)
				{
					Destroy(_holes[element].gameObject);
				}
				_holes.Remove(element);
			}
		}

		if (_holeTemplate == null)
		{
			return;
		}

		foreach (GameObject element in _ignoredElements)
		{
			RectTransform hole;
			if (!_holes.TryGetValue(element, out hole) || hole == null)
			{
				hole = Instantiate(_holeTemplate, _holeTemplate.parent);
				hole.name = "Hole_" + element.name;
				_holes[element] = hole;
			}

			RectTransform elementRect = element.transform as RectTransform;
			hole.position = element.transform.position;
			if (elementRect != null)
			{
				hole.sizeDelta = elementRect.rect.size;
			}

			bool show = element.activeInHierarchy;
			if (hole.gameObject.activeSelf != show)
			{
				hole.gameObject.SetActive(show);
			}
		}
	}

	#endregion
}
