using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene's UI root: registers every screen under it, shows one screen at a time with a stack of popups
/// over it, and sends the device back button to the screen on top.
/// </summary>
public class ScreenFacade : MonoBehaviour
{
	private const string LOG_TAG = "[ScreenFacade] ";

	private class Popup
	{
		public ScreenBase _screen;
		public Action _onClosed;
	}

	private readonly List<ScreenBase> _screens = new List<ScreenBase>();
	private readonly List<Popup> _popups = new List<Popup>();
	private readonly Stack<ScreenBase> _history = new Stack<ScreenBase>();
	private Camera _mainUICamera;
	private ScreenBase _screen;

	/// <summary>The screen the scene opens with, if any.</summary>
	[SerializeField]
	private ScreenBase _firstScreen = null;

	public static ScreenFacade Instance { get; private set; }

	/// <summary>The screen on top: the last popup opened, else the screen under the popups.</summary>
	public ScreenBase _pCurrentScreen { get { return _popups.Count > 0 ? _popups[_popups.Count - 1]._screen : _screen; } }

	/// <summary>The screen shown under the popups.</summary>
	public ScreenBase _pBaseScreen { get { return _screen; } }

	/// <summary>True once Start has registered the scene's screens (a freshly loaded scene's facade is not yet ready).</summary>
	public bool _pScreensRegistered { get; private set; }

	/// <summary>True while any popup is open over the current screen.</summary>
	public bool _pMoreThanOneFlowActive { get { return _popups.Count > 0; } }

	public IEnumerable<ScreenBase> _pPopups { get { return _popups.Select(p => p._screen); } }

	public Camera _pMainUICamera
	{
		get
		{
			if (_mainUICamera == null)
			{
				GameObject uiCamera = GameObject.Find("UICamera");
				_mainUICamera = uiCamera != null ? uiCamera.GetComponent<Camera>() : null;
			}

			return _mainUICamera;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	/// <summary>Registers the screens once every object of the scene is awake (screens set their instances in Awake).</summary>
	void Start()
	{
		_screens.AddRange(GetComponentsInChildren<ScreenBase>(true));
		foreach (ScreenBase screen in _screens)
		{
			screen.Register();
		}

		foreach (ScreenBase screen in _screens)
		{
			screen.OnNewScreensRegistered();
		}

		_pScreensRegistered = true;

		if (_firstScreen != null)
		{
			ShowScreen(_firstScreen);
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public bool IsScreenOnTop(ScreenBase screen)
	{
		if (screen == null)
		{
			return false;
		}

		return _popups.Count > 0 ? _popups[_popups.Count - 1]._screen == screen : _screen == screen;
	}

	/// <summary>The registered screen of that name, or null.</summary>
	public ScreenBase GetScreen(string screenName)
	{
		return _screens.FirstOrDefault(s => s != null && s.name == screenName);
	}

	public void ShowScreen(string screenName, bool fadeToBlack = false, bool fromUpdate = false, Action onShown = null)
	{
		ScreenBase screen = GetScreen(screenName);
		if (screen == null)
		{
			Debug.LogError(LOG_TAG + "ShowScreen: no screen named " + screenName);
			return;
		}

		ShowScreen(screen, onShown);
	}

	/// <summary>Hides the current screen and its popups, then shows this one; the hidden screen can be gone back to.</summary>
	public void ShowScreen(ScreenBase screen, Action onShown = null)
	{
		if (screen == null)
		{
			return;
		}

		if (_screen != null && _screen != screen)
		{
			_history.Push(_screen);
		}

		SwitchTo(screen, onShown);
	}

	public void ShowPreviousScreen(Action onShown)
	{
		while (_history.Count > 0)
		{
			ScreenBase previous = _history.Pop();
			if (previous != null)
			{
				SwitchTo(previous, onShown);
				return;
			}
		}

		Debug.LogWarning(LOG_TAG + "ShowPreviousScreen: no previous screen");
	}

	private void SwitchTo(ScreenBase screen, Action onShown)
	{
		while (_popups.Count > 0)
		{
			ClosePopup(_popups[_popups.Count - 1]);
		}

		if (_screen != null && _screen._pIsShowing && _screen != screen)
		{
			_screen.Hide();
		}

		_screen = screen;
		if (!screen._pIsShowing)
		{
			screen.Show();
		}

		onShown?.Invoke();
		screen.CompleteShow();
	}

	/// <summary>Opens the popup over the current screen and any popups already open.</summary>
	public void ShowPopupOverlay(ScreenBase popup, Action onShown = null, Action onClosed = null)
	{
		if (popup == null)
		{
			Debug.LogError(LOG_TAG + "ShowPopupOverlay: no popup");
			return;
		}

		if (popup._pIsShowing)
		{
			Debug.LogWarning(LOG_TAG + "ShowPopupOverlay: already showing: " + popup.name);
			return;
		}

		_popups.Add(new Popup { _screen = popup, _onClosed = onClosed });
		popup.transform.SetAsLastSibling();
		popup.Show();
		onShown?.Invoke();
		popup.CompleteShow();
	}

	/// <summary>A screen ended its flow: a popup closes (its onClosed runs); the current screen is hidden.</summary>
	internal void OnFlowEnded(ScreenBase screen)
	{
		Popup popup = _popups.FirstOrDefault(p => p._screen == screen);
		if (popup != null)
		{
			ClosePopup(popup);
			return;
		}

		screen.Hide();
		if (_screen == screen)
		{
			_screen = null;
		}
	}

	private void ClosePopup(Popup popup)
	{
		_popups.Remove(popup);
		if (popup._screen != null)
		{
			popup._screen.Hide();
		}

		popup._onClosed?.Invoke();
	}

	/// <summary>
	/// The device back button goes to the top popup, else the current screen; the darkening overlay hands it on to
	/// the popup under it, which opened it.
	/// </summary>
	public void DeviceBackButton()
	{
		bool isHandled = false;
		for (int i = _popups.Count - 1; i >= 0 && !isHandled; i--)
		{
			_popups[i]._screen.DeviceBackButtonPressed(ref isHandled);
			if (!(_popups[i]._screen is ScreenLayer_Darken))
			{
				return;
			}
		}

		if (!isHandled && _screen != null)
		{
			_screen.DeviceBackButtonPressed(ref isHandled);
		}
	}
}
