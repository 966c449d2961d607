using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The tutorial layer laid over the HUD, hatchery and egg maker screens (they add it as a layer, so it shows and
/// hides with them). The Ftue modules drive it through the static calls: a target highlight over the element
/// the step is about, a pointing hand that shows where to tap, and a message box whose close button raises
/// _OnMsgClose. Targets and hands can stay put ("Centre") or follow a UI element or a world object each frame.
/// </summary>
public class ScreenLayerFtue2 : ScreenBaseProject
{
	private const string DEBUG_LOG_PREFIX = "[ScreenLayerFtue2] ";

	/// <summary>Raised when the player closes the tutorial message.</summary>
	public static event Action _OnMsgClose;

	private static ScreenLayerFtue2 _instance;

	public static ScreenLayerFtue2 _pInstance
	{
		get { return _instance; }
	}

	// Highlight drawn over the element the step is about.
	[SerializeField]
	private RectTransform _target = null;
	// Pointing hand; its pose (rotation, mirroring) comes from ClickCentreAndShow.
	[SerializeField]
	private RectTransform _click = null;
	[SerializeField]
	private Animation _clickAnim = null;
	// Full-screen blocker that stops taps away from the target.
	[SerializeField]
	private Image _tapBlocker = null;
	[SerializeField]
	private GameObject _message = null;
	[SerializeField]
	private TextMeshProUGUI _messageText = null;
	[SerializeField]
	private Animation _messageAnim = null;

	/// <summary>What a target or the hand is placed on.</summary>
	private class Placement
	{
		public bool _shown;
		public RectTransform _followRect;
		public Transform _followWorld;
		public Vector3 _position;
	}

	private readonly Placement _targetPlacement = new Placement();
	private readonly Placement _clickPlacement = new Placement();
	private bool _targetBlocksTarget;
	private bool _blocksUnfocusedTaps = true;
	private bool _messageShown;

	#region Lifecycle

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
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
		Refresh();
	}

	protected override void Update()
	{
		base.Update();
		Refresh();
	}

	#endregion

	#region Target

	/// <summary>Shows the target over the element; blockTarget keeps taps off the element too (the message must be read first).</summary>
	public static void TargetCentreAndShow(RectTransform target, bool blockTarget)
	{
		if (!CheckInstance("TargetCentreAndShow") || target == null)
		{
			return;
		}

		_instance.Place(_instance._targetPlacement, target.position);
		_instance.SizeTarget(target);
		_instance._targetBlocksTarget = blockTarget;
	}

	/// <summary>Shows the target at a position of the UI (world position of the canvas).</summary>
	public static void TargetCentreAndShow(Vector3 position, bool blockTarget)
	{
		if (!CheckInstance("TargetCentreAndShow"))
		{
			return;
		}

		_instance.Place(_instance._targetPlacement, position);
		_instance._targetBlocksTarget = blockTarget;
	}

	/// <summary>Keeps the target over a UI element that moves (a list slot); null stops following and hides it.</summary>
	public static void TargetFollowRectTransform(RectTransform target)
	{
		if (!CheckInstance("TargetFollowRectTransform"))
		{
			return;
		}

		_instance.Follow(_instance._targetPlacement, target, null);
		_instance.SizeTarget(target);
		_instance._targetBlocksTarget = false;
	}

	/// <summary>Keeps the target over an object of the game world; null stops following and hides it.</summary>
	public static void TargetFollowWorldSpaceTransform(Transform target)
	{
		if (!CheckInstance("TargetFollowWorldSpaceTransform"))
		{
			return;
		}

		_instance.Follow(_instance._targetPlacement, null, target);
		_instance._targetBlocksTarget = false;
	}

	/// <summary>Whether taps away from the target are blocked while it shows (they are by default).</summary>
	public static void TargetBlocksUnfocusedTaps(bool blocks)
	{
		if (!CheckInstance("TargetBlocksUnfocusedTaps"))
		{
			return;
		}

		_instance._blocksUnfocusedTaps = blocks;
		_instance.Refresh();
	}

	public static void TargetHide()
	{
		if (_instance == null)
		{
			return;
		}

		_instance.Hide(_instance._targetPlacement);
		_instance._targetBlocksTarget = false;
	}

	#endregion

	#region Click (pointing hand)

	/// <summary>Points the hand at the element: mirrored when flip is set, turned by angle degrees.</summary>
	public static void ClickCentreAndShow(RectTransform target, bool flip, float angle)
	{
		if (!CheckInstance("ClickCentreAndShow") || target == null)
		{
			return;
		}

		_instance.Place(_instance._clickPlacement, target.position);
		_instance.PoseClick(flip, angle);
	}

	/// <summary>Keeps the hand on a UI element that moves; null stops following and hides it.</summary>
	public static void ClickFollowRectTransform(RectTransform target, float angle)
	{
		if (!CheckInstance("ClickFollowRectTransform"))
		{
			return;
		}

		_instance.Follow(_instance._clickPlacement, target, null);
		_instance.PoseClick(false, angle);
	}

	/// <summary>Keeps the hand on an object of the game world; null stops following and hides it.</summary>
	public static void ClickFollowWorldSpaceTransform(Transform target, float angle)
	{
		if (!CheckInstance("ClickFollowWorldSpaceTransform"))
		{
			return;
		}

		_instance.Follow(_instance._clickPlacement, null, target);
		_instance.PoseClick(false, angle);
	}

	public static void ClickHide()
	{
		if (_instance == null)
		{
			return;
		}

		_instance.Hide(_instance._clickPlacement);
	}

	#endregion

	#region Message

	/// <summary>Shows the tutorial message; its close button raises _OnMsgClose.</summary>
	public static void MessageShow(string text)
	{
		if (!CheckInstance("MessageShow"))
		{
			return;
		}

		_instance._messageShown = true;
		if (_instance._messageText != null)
		{
			_instance._messageText.text = text;
		}

		if (_instance._messageAnim != null)
		{
			_instance._messageAnim.Rewind();
			_instance._messageAnim.Play();
		}

		_instance.Refresh();
	}

	/// <summary>Hides the message without raising _OnMsgClose.</summary>
	public static void MessageHide()
	{
		if (_instance == null)
		{
			return;
		}

		_instance._messageShown = false;
		_instance.Refresh();
	}

	/// <summary>The message's close button.</summary>
	public void BtnMessageClose()
	{
		if (!_messageShown)
		{
			return;
		}

		_messageShown = false;
		Refresh();

		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}

		_OnMsgClose?.Invoke();
	}

	#endregion

	#region Layout

	private static bool CheckInstance(string call)
	{
		if (_instance == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + call + ": no tutorial layer in this scene");
			return false;
		}
		return true;
	}

	private void Place(Placement placement, Vector3 position)
	{
		placement._shown = true;
		placement._followRect = null;
		placement._followWorld = null;
		placement._position = position;
		Refresh();
	}

	private void Follow(Placement placement, RectTransform followRect, Transform followWorld)
	{
		placement._shown = followRect != null || followWorld != null;
		placement._followRect = followRect;
		placement._followWorld = followWorld;
		Refresh();
	}

	private void Hide(Placement placement)
	{
		placement._shown = false;
		placement._followRect = null;
		placement._followWorld = null;
		Refresh();
	}

	private void SizeTarget(RectTransform target)
	{
		if (_target != null && target != null)
		{
			_target.sizeDelta = target.rect.size;
		}
	}

	private void PoseClick(bool flip, float angle)
	{
		if (_click == null)
		{
			return;
		}

		_click.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
		_click.localScale = new Vector3(flip ? -1.0f : 1.0f, 1.0f, 1.0f);

		if (_clickAnim != null)
		{
			_clickAnim.Rewind();
			_clickAnim.Play();
		}
	}

	/// <summary>Moves the followed pieces and sets what shows and what blocks taps.</summary>
	private void Refresh()
	{
		Apply(_targetPlacement, _target);
		Apply(_clickPlacement, _click);

		if (_message != null && _message.activeSelf != _messageShown)
		{
			_message.SetActive(_messageShown);
		}

		if (_tapBlocker != null)
		{
			// Taps away from the target are stopped while a target or the message is up, unless a step lets them through.
			_tapBlocker.raycastTarget = (_targetPlacement._shown || _messageShown) && (_blocksUnfocusedTaps || _targetBlocksTarget);
		}
	}

	private void Apply(Placement placement, RectTransform piece)
	{
		if (piece == null)
		{
			return;
		}

		// A followed object that went away hides its piece.
		if (placement._shown && placement._followRect == null && placement._followWorld == null
			&& (!ReferenceEquals(placement._followRect, null) || !ReferenceEquals(placement._followWorld, null)))
		{
			placement._shown = false;
		}

		if (piece.gameObject.activeSelf != placement._shown)
		{
			piece.gameObject.SetActive(placement._shown);
		}

		if (!placement._shown)
		{
			return;
		}

		if (placement._followRect != null)
		{
			piece.position = placement._followRect.position;
		}
		else if (placement._followWorld != null)
		{
			Vector3 position;
			if (WorldToLayer(placement._followWorld.position, piece, out position))
			{
				piece.position = position;
			}
		}
		else
		{
			piece.position = placement._position;
		}
	}

	/// <summary>Where a point of the game world (seen by the main camera) lies on this layer.</summary>
	private bool WorldToLayer(Vector3 worldPosition, RectTransform piece, out Vector3 position)
	{
		position = Vector3.zero;
		Camera gameCamera = Camera.main;
		RectTransform parent = piece.parent as RectTransform;
		if (gameCamera == null || parent == null)
		{
			return false;
		}

		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(gameCamera, worldPosition);
		Camera uiCamera = ScreenFacade.Instance != null ? ScreenFacade.Instance._pMainUICamera : null;
		Vector2 localPoint;
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPoint, uiCamera, out localPoint))
		{
			return false;
		}

		position = parent.TransformPoint(new Vector3(localPoint.x, localPoint.y, 0.0f));
		return true;
	}

	#endregion
}
