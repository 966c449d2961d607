/*
 * Base screen that keeps an optional RectTransform matched to the device safe area, and exposes an
 * analytics name and a button-animation helper. The safe area is checked on show and on every
 * Update, but it is only reapplied when it differs from the last rect applied.
 */
using UnityEngine;

public class ScreenBaseProject : ScreenBase
{
    #region Members

	[SerializeField]
	private RectTransform			_screenSafeRect				= null;
	[SerializeField]
	private string					_nameForAnalytics			= null;

	/// <summary>
	/// Starts as an empty rect, so any non-empty safe area counts as changed on the first check and
	/// gets applied.
	/// </summary>
	private Rect					_lastSafeArea				= new Rect (0.0f, 0.0f, 0.0f, 0.0f);

	#endregion // Members

	#region Properties

	private bool					_pUseSafeArea				{ get { return _screenSafeRect != null; } }

	public string					_pNameForAnalytics			{ get { return _nameForAnalytics; } }

	#endregion // Properties

	#region System

	protected override void			OnShowScreen				()
	{
		base.OnShowScreen ();

		// SAFE AREA
		if (_pUseSafeArea)
		{
			RefeshScreenSafe ();
		}

		// GARBAGE COLLECT
		System.GC.Collect ();
	}

	protected override void			Update						()
	{
		base.Update ();

		if (_pUseSafeArea)
		{
			RefeshScreenSafe ();
		}
	}

	#endregion // System
	
	#region Safe Area

	private void					RefeshScreenSafe			()
	{
		var safeArea = GetSafeArea ();
 
		if (safeArea != _lastSafeArea)
		{
			ApplySafeArea(safeArea);
		}
	}

	private Rect					GetSafeArea					()
	{
		return Screen.safeArea;
	}

	private void					ApplySafeArea				(Rect rect)
	{
		if (_screenSafeRect == null)
		{
			return;
		}

		_lastSafeArea = rect;
        
		// Convert from screen space values
		var safeAreaMin = rect.position;
		var safeAreaMax = rect.position + rect.size;
        
		// Convert from pixel values and apply
		safeAreaMin.x /= Screen.width;
		// Anchors are fractions of the screen: on a 1125×2436 screen, a safe area starting at y
		// 102 with height 2202 gives anchor y from 0.042 to 0.946.
		safeAreaMin.y /= Screen.height;
		safeAreaMax.x /= Screen.width;
		safeAreaMax.y /= Screen.height;

		_screenSafeRect.anchorMin = safeAreaMin;
		_screenSafeRect.anchorMax = safeAreaMax;
	}

	#endregion // Safe Area

	#region Buttons

	public float				PlayButtonAnimation			(Animation anim)
	{
		if (anim != null)
		{
			anim.Play ();
			// Returning the clip length lets callers wait for the animation to finish; with no
			// Animation the wait is 0.
			return anim.clip.length;
		}

		return 0.0f;
	}

	#endregion // Buttons
}
