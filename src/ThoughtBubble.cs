/*
 * Shows one thought icon over the OmNom actor for up to 10 s through static ShowBubble and
 * HideBubble calls that forward to the single registered instance. Update counts the display time
 * and moves the bubble each frame by projecting the actor's target position through the main
 * camera into the canvas. Hiding, by timeout, request or tap, reports to OmNomController with a
 * reminder time, and a tap while the HUD is on top runs the action matching the shown icon.
 */
using UnityEngine;




public class ThoughtBubble : MonoBehaviour
{
	private const string ANIM_TRIG_SHOW			= "Show";
	private const string ANIM_TRIG_HIDE			= "Hide";

	private const float TIME_DISPLAY			= 10.0f;

	private const string DEBUG_LOG_PREFIX = "ThoughtBubble - ";

	/// <summary>
	/// Set in Awake, so the last instance to wake receives the static calls; they do nothing while
	/// it is null.
	/// </summary>
	private static ThoughtBubble _instance;

	[SerializeField]
	private GameObject[] _icons = new GameObject[ (int)eThoughtType.NUM_TYPES ];
	[SerializeField]
	private Canvas		_canvas;

	/// <summary>
	/// _shuttingDown stops the display timer once a hide starts; _active is cleared at hide and
	/// again by the hide animation's event.
	/// </summary>
	private bool		_shuttingDown;
	private bool		_active;
	private float		_timer;
	private Animator	_anims;
	private eThoughtType _typeCurrent;
	private RectTransform	_rectTrans;

	private ActorLogicOmNom				_omNom;

	public enum eThoughtType
	{
		PRESENTS,
		GOLDEN_FRUIT,
		FLOATING_CHEST,
		NATURES_GIFT,

		NUM_TYPES
	}

	public static bool	_pIsShowing
	{
		get{ return _instance == null ? false : _instance._active; }
	}


	public static void ShowBubble( eThoughtType type )
	{
		if( _instance == null )
		{
			return;
		}
		Debug.Log( DEBUG_LOG_PREFIX + "request to show bubble: " + type );
		_instance.OnShow( type );
	}

	public static void HideBubble()
	{
		if( _instance == null )
		{
			return;
		}
		Debug.Log( DEBUG_LOG_PREFIX + "request to hide bubble" );
		if( !_pIsShowing )
		{
			Debug.Log( DEBUG_LOG_PREFIX + "request ignored as not shown" );
			return;
		}
		_instance.OnHide( false );
	}

	private void Awake()
	{
		_instance = this;
		_active = false;
		_anims = GetComponent<Animator>();
		_rectTrans = GetComponent<RectTransform>();
	}

	private void Start()
	{
	}

	private void Update()
	{
		if( !_active )
		{
			return;
		}
		if( !_shuttingDown )
		{
			_timer += Time.deltaTime;
			// Timeout counts as no interaction; OnHide clears _active, so Update returns from the
			// next frame on.
			if( _timer >= TIME_DISPLAY )
			{
				OnHide( false );
			}
		}

		if( _omNom == null && OmNomController._pInstance != null )
		{
			_omNom = OmNomController._pInstance._pActorOmNom;
		}
		if( _omNom == null )
		{
			return;
		}

		if( _canvas == null )
		{
			return;
		}

		if( _rectTrans == null )
		{
			return;
		}

		// World to screen via the main camera, then screen to a local point in the canvas using
		// the canvas camera, then back to world space so it can be assigned to position.
		Vector3 viewportPos = Camera.main.WorldToScreenPoint( _omNom._pTargetPos );
		Vector2 worldObject_ScreenPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( _canvas.transform as RectTransform, viewportPos, _canvas.worldCamera, out worldObject_ScreenPosition );

		_rectTrans.position = _canvas.transform.TransformPoint(worldObject_ScreenPosition);
	}

	private void OnDestroy()
	{
	}

	public void OnBtnInteract()
	{
		Debug.Log( DEBUG_LOG_PREFIX + "interacted with" );
		OnHide( true );
	}

	/// <summary>
	/// Called by the hide animation when it finishes.
	/// </summary>
	public void OnAnimTriggerDone()
	{
		_active = false;
	}

	private void OnShow( eThoughtType type )
	{
		// A request while a bubble is showing is dropped, not queued or swapped.
		if( _active )
		{
			return;
		}

		Debug.Log( DEBUG_LOG_PREFIX + "showing " + type );

		if( type >= eThoughtType.NUM_TYPES )
		{
			return;
		}

		// A chest bubble needs an active chest, and any bubble needs GameData with the OmNom actor
		// active.
		if( type == eThoughtType.FLOATING_CHEST && !TreasureChestController._pChestActive )
		{
			return;
		}

		if( GameData._pInstance == null )
		{
			return;
		}

		if( ! GameData._pInstance._omNomActive )
		{
			return;
		}

		int index = (int)type;
		_typeCurrent = type;

		if( _icons[ index ] == null )
		{
			return;
		}

		for( int i = 0; i < _icons.Length; i++ )
		{
			// Only the requested icon stays active.
			_icons[i].SetActive( i == index );
		}

		if( _anims != null )
		{
			_anims.SetTrigger( ANIM_TRIG_SHOW );
		}

		_active = true;
		_shuttingDown = false;
		_timer = 0.0f;

		Debug.Log( DEBUG_LOG_PREFIX + "success" );
	}

	private void OnHide( bool interacted )
	{
		if( _anims != null )
		{
			_anims.SetTrigger( ANIM_TRIG_HIDE );
		}

		Debug.Log( DEBUG_LOG_PREFIX + "hiding" );

		_active = false;
		_shuttingDown = true;

		if( OmNomController._pInstance != null )
		{
			// A tap passes -1; a timeout or hide request passes the GameData no-interaction
			// reminder time.
			OmNomController._pInstance.ResetThoughtBubbleTimer( _typeCurrent, interacted ? -1 : GameData._pInstance._omNomRemindTimeNoInteraction );
		}

		if( !interacted )
		{
			return;
		}

		// Actions run only for taps and only while the HUD is the top screen.
		if( !ScreenHelper._pHudOnTop )
		{
			return;
		}

		switch( _typeCurrent )
		{
			case eThoughtType.FLOATING_CHEST:
			{
				TreasureChestController.TriggerClickArtificially();
				break;
			}

			case eThoughtType.GOLDEN_FRUIT:
			{
				if( ScreenInRoom._pInstance != null )
				{
					ScreenInRoom._pInstance.OnBtnSpeedBuff();
				}
				break;
			}

			case eThoughtType.PRESENTS:
			{
				if( ScreenInRoom._pInstance != null )
				{
					ScreenInRoom._pInstance.DoubleRewardTimer_OnClick();
				}
				break;
			}

            case eThoughtType.NATURES_GIFT:
                {
                    if (ScreenInRoom._pInstance != null)
                    {
                        ScreenInRoom._pInstance.OnBtnNaturesGift();
                    }
                    break;
                }
            default:
            {
				break;
			}
		}
	}
}
