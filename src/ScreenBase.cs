using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every screen and popup. The ScreenFacade registers the scene's screens and shows them: a shown
/// screen's object is active, a hidden one's is not. A screen ends its own flow with EndFlow, which hands
/// it back to the facade to be hidden (a popup's onClosed then runs).
/// </summary>
public class ScreenBase : MonoBehaviour
{
	public enum ScreenTweenType
	{
		None,
		TweenIn,
		TweenOut,
	}

	private readonly List<ScreenBase> _layers = new List<ScreenBase>();

	public bool _pIsShowing { get; private set; }

	/// <summary>Screens show and hide at once (there is no renderer to tween), so no tween is ever running.</summary>
	public bool _pIsTweening { get { return false; } }

	public ScreenTweenType _pCurrentTweenType { get; private set; }

	#region Hooks

	protected virtual void Awake()
	{
	}

	protected virtual void Update()
	{
	}

	/// <summary>Called once when the facade registers the screen.</summary>
	protected virtual void OnRegisterScreen()
	{
	}

	/// <summary>Called once every screen of the scene is registered.</summary>
	public virtual void OnNewScreensRegistered()
	{
	}

	protected virtual void OnShowScreen()
	{
	}

	protected virtual void OnScreenShowComplete()
	{
	}

	protected virtual void OnExitScreen()
	{
	}

	/// <summary>The device back button, sent to the top screen first; set isHandled to stop it going further.</summary>
	protected virtual void OnDeviceBackButtonPressed(ref bool isHandled)
	{
	}

	#endregion

	/// <summary>Adds a layer screen that is shown and hidden together with this one.</summary>
	public void AddLayer(ScreenBase layer)
	{
		if (layer != null && !_layers.Contains(layer))
		{
			_layers.Add(layer);
		}
	}

	/// <summary>Ends this screen's flow: the facade hides it, then onEnded runs.</summary>
	public void EndFlow(Action onEnded = null)
	{
		if (!_pIsShowing)
		{
			return;
		}

		if (ScreenFacade.Instance != null)
		{
			ScreenFacade.Instance.OnFlowEnded(this);
		}
		else
		{
			Hide();
		}

		onEnded?.Invoke();
	}

	#region Called by the facade

	internal void Register()
	{
		if (!_pIsShowing)
		{
			gameObject.SetActive(false);
		}

		OnRegisterScreen();
	}

	internal void Show()
	{
		_pIsShowing = true;
		_pCurrentTweenType = ScreenTweenType.TweenIn;
		gameObject.SetActive(true);
		OnShowScreen();
		foreach (ScreenBase layer in _layers)
		{
			if (layer != null && !layer._pIsShowing)
			{
				layer.Show();
				layer.CompleteShow();
			}
		}
	}

	internal void CompleteShow()
	{
		_pCurrentTweenType = ScreenTweenType.None;
		OnScreenShowComplete();
	}

	internal void Hide()
	{
		_pIsShowing = false;
		_pCurrentTweenType = ScreenTweenType.TweenOut;
		OnExitScreen();
		foreach (ScreenBase layer in _layers)
		{
			if (layer != null && layer._pIsShowing)
			{
				layer.Hide();
			}
		}
		gameObject.SetActive(false);
		_pCurrentTweenType = ScreenTweenType.None;
	}

	internal void DeviceBackButtonPressed(ref bool isHandled)
	{
		OnDeviceBackButtonPressed(ref isHandled);
	}

	#endregion
}
