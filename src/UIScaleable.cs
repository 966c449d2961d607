/*
 * Adapts a layout to tablets. It scales this rect by _tabletScale, moves every panel background to
 * a fixed Y, and sets the game slot's bottom offset; the phone branch restores the defaults. The
 * same layout is applied in Awake from the device info, every frame while _debug is set, and from
 * a debug menu toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScaleable : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "[UIScaleable] ";
	/// <summary>
	/// Tablet Y 245 versus 490 default; bottom offset 685 on tablet versus 885 on phone.
	/// </summary>
	private const float BACKGROUND_POSY_DEFAULT = 490.0f;
	private const float BACKGROUND_POSY_TABLET = 245.0f;
	private const float GAMESLOT_BOTTOM_TABLET = 685.0f;
	private const float GAMESLOT_BOTTOM_PHONE = 885.0f;

	[SerializeField]
	private float _tabletScale = 0.75f;

	[SerializeField]
	private bool _isTablet;
	[SerializeField]
	private bool _debug;

	[SerializeField]
	private RectTransform[] _panelBackgrounds;
	[SerializeField]
	private RectTransform _gameSlotRect;
	private RectTransform _scaleableRect;
	private void Awake()
	{
		_scaleableRect = GetComponent<RectTransform>();
		// The device flag overwrites any value serialised in the inspector.
		_isTablet = DeviceInfoFacade._pIsTablet;

		if(_isTablet)
		{
			_scaleableRect.localScale = Vector3.one * _tabletScale;

			// Every element of _panelBackgrounds must be assigned; only the Y position changes.
			foreach(RectTransform background in _panelBackgrounds)
			{
				background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_TABLET);
			}

			if(_gameSlotRect != null)
			{
				// offsetMin.y sets the bottom edge relative to the anchors; x is kept.
				_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_TABLET);
			}
		}
		else
		{
			_scaleableRect.localScale = Vector3.one;

			foreach (RectTransform background in _panelBackgrounds)
			{
				background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_DEFAULT);
			}
			if (_gameSlotRect != null)
			{
				_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_PHONE);
			}
		}

		AddDebugMenu();
	}
	
	private void Update()
	{
		// Reapplies the layout every frame, so with _debug on, changing _isTablet in the inspector
		// shows at once.
		if(_debug)
		{
			if (_isTablet)
			{
				_scaleableRect.localScale = Vector3.one * _tabletScale;

				foreach (RectTransform background in _panelBackgrounds)
				{
					background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_TABLET);
				}

				if(_gameSlotRect != null)
				{
					_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_TABLET);
				}
			}
			else
			{
				_scaleableRect.localScale = Vector3.one;

				foreach (RectTransform background in _panelBackgrounds)
				{
					background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_DEFAULT);
				}
				if (_gameSlotRect != null)
				{
					_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_PHONE);
				}
			}
		}
	}
	private void AddDebugMenu()
	{
		// Each instance registers its own root menu during Awake.
		MirevexDebugMenu menuBestTilesTime = new MirevexDebugMenu("TABLET SCALE");

		menuBestTilesTime.AddButton(new MirevexDebugMenuButton(
			menuBestTilesTime,
			"TOGGLE ON/OFF",
			delegate
			{
				// Flips the flag, then applies the same layout branch as Awake.
				_isTablet = !_isTablet;
				if(_isTablet)
				{
					_scaleableRect.localScale = Vector3.one * _tabletScale;

					foreach(RectTransform background in _panelBackgrounds)
					{
						background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_TABLET);
					}

					if(_gameSlotRect != null)
					{
						_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_TABLET);
					}
				}
				else
				{
					_scaleableRect.localScale = Vector3.one;

					foreach (RectTransform background in _panelBackgrounds)
					{
						background.anchoredPosition = new Vector2(background.anchoredPosition.x, BACKGROUND_POSY_DEFAULT);
					}
					if (_gameSlotRect != null)
					{
						_gameSlotRect.offsetMin = new Vector2(_gameSlotRect.offsetMin.x, GAMESLOT_BOTTOM_PHONE);
					}
				}
			}
		));



		MirevexDebugMenuManager.RegisterRootDebugMenu(menuBestTilesTime);
	}

}
