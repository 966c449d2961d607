/*
 * A UI button for one spell that can be bought, clicked or dragged to cast it. Awake reads the
 * lock state and price, finds the UI camera, adds an EventTrigger that routes pointer events to
 * the handlers below, and fetches the spell instance. Each Update plays a prompt animation at an
 * interval, follows lock changes, refreshes the cooldown fill and eases the icon and border pulse
 * back to scale 1. A click buys a locked spell or casts an unlocked one at Vector3.zero, and a
 * drag end holding a pooled effect can cast where the pointer ray meets the ground plane. Casting
 * goes through CastDraggedSpell, which slides the top image in and out one second later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class SpellSlot : MonoBehaviour
{
	private readonly Color COLOUR_ACTIVE_DRAG	= new Color( 1.0f, 1.0f, 1.0f, 0.3f );
	private const string DEBUG_LOG_PREFIX = "SpellSlot - ";
	private const float OFFSET_SPELL_FX	= 8;

	/// <summary>
	/// Set in the inspector; drives the lock check, price, spell instance lookup and effect pool
	/// choice.
	/// </summary>
	public ControllerSpells.eSpells _spellType;
	public Image _coolDownFillImage;
	public Image _spellIconImage;
	public Sprite _spellIconActive;
	public Sprite _spellIconInactive;
	public SlideImage _topSlideImage;
	public GameObject _lockedOverlay;

	public TextMeshProUGUI _lockedPrice;
	/// <summary>
	/// Cached lock state, re-queried every Update; it blocks casting and makes clicks try a
	/// purchase.
	/// </summary>
	private bool _locked;

	public RectTransform _borderRectTransform;

	private Image _bgImage;

	private Vector3 _dragPosScreen;
	private Vector3 _dragPosWorld;
	private bool _dragging;

	private Camera _uiCamera;

	private SpellBook _spellBook;

	public SpellBook _pSpellBook
	{
		set{ _spellBook = value; }
	}

	/// <summary>
	/// Null leaves clicks, casting and the cooldown display doing nothing.
	/// </summary>
	protected SpellBase _spell;

	/// <summary>
	/// Effect object that DragEnd returns to its pool; a drag end casts only while this is set.
	/// </summary>
	private GameObject _fxObject;
	private Animation _anim;
	private AudioSource _audioLoop;

	//animation clips
	const string ANIM_CLIP_BUTTON_CLICK = "ButtonClick";
	const string ANIM_CLIP_SPELL_UNLOCK	= "SpellUnlock";
	const string ANIM_CLIP_SPELL_BUTTON_PROMPT = "SpellButtonPrompt";
	/// <summary>
	/// Seconds between prompt attempts; _promptTimeOffset is added only to the first countdown, so
	/// interval 10 and offset 3 prompts first after 13 s, then every 10 s.
	/// </summary>
	public float _promptInterval = 10f;
	public float _promptTimeOffset;


	public ControllerSpells.eSpells _pSpellType
	{
		get { return _spellType; }
	}

	/// PROTECTED REGION

	protected virtual void Awake()
	{
		// Only an unlocked slot hides its overlay here; a locked slot keeps the overlay as it is
		// in the scene.
		_locked = ControllerSpells.IsSpellLocked(_spellType);

		if (!_locked && _lockedOverlay != null)
		{
			_lockedOverlay.SetActive(false);
		}

		_anim = GetComponent<Animation>();

		if (_lockedPrice != null)
		{
			_lockedPrice.text = ControllerSpells.SpellPurchasePrice(_spellType).ToString();
		}

		// UI
		if( Facades<ScreenFacade>.Instance != null )
		{
			_uiCamera = Facades<ScreenFacade>.Instance._pMainUICamera;
		}
		else
		{
			_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
		}

		_bgImage = GetComponent<Image>();
		// Each entry casts the BaseEventData it receives to PointerEventData before calling its
		// handler.
		EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry;

		// Drag
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.Drag;
		entry.callback.AddListener ((data) => { OnDrag((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// Drag End
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.EndDrag;
		entry.callback.AddListener ((data) => { DragEnd((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// Drag Begin
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.BeginDrag;
		entry.callback.AddListener ((data) => { DragStart((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// PointerUp
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerUp;
		entry.callback.AddListener ((data) => { PointerUp((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// PointerEnter
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerEnter;
		entry.callback.AddListener ((data) => { PointerEnter((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// PointerExit
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerExit;
		entry.callback.AddListener ((data) => { PointerExit((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		// PointerClick
		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback.AddListener ((data) => { PointerClick((PointerEventData)data); } );
		trigger.triggers.Add(entry);


		_spell = ControllerSpells.GetSpellInstance( _spellType );

		// spell icon
		if( _spellIconImage != null )
		{
			_spellIconRectTransform = _spellIconImage.GetComponent<RectTransform>();
		}

		// _borderScale is not set here; it starts at 0 and the Max in Update clamps it to 1 on the
		// first frame.
		_spellIconScale = 1.0f;
		_promptCountdown = _promptInterval + _promptTimeOffset;
	}


	protected virtual void Update()
	{
		// The countdown resets to a full interval even when the prompt conditions fail, so a spell
		// that becomes castable waits up to one interval for its prompt.
		if( (_promptCountdown -= Time.deltaTime) <= 0 )
		{
			if( !_locked && _spell != null && !_spell._pIsActive && _spell._pCanBeCast 
				&& ( !ControllerFtue._pFtueActive || ControllerFtue._pInstance.AllowsSpellUse( _spellType ) )
				&& ( ControllerSpells._pInstance == null || ! ControllerSpells._pInstance._pSpellCastIsBlocked )
				&& _anim != null )
			{
				_anim.Play( ANIM_CLIP_SPELL_BUTTON_PROMPT );
			}
			_promptCountdown = _promptInterval;
		}

		// Locked slots re-query each frame and return early, skipping the cooldown and pulse; on
		// unlock the unlock clip plays, or the overlay is hidden directly when there is no
		// Animation. A newly locked slot shows the overlay and rewinds the animation.
		if( _locked )
		{
			_locked = ControllerSpells.IsSpellLocked(_spellType);

			if (_locked)
			{
				return;
			}
			else if (_anim != null)
			{
				_anim.Play(ANIM_CLIP_SPELL_UNLOCK);
			}
			else if (_lockedOverlay != null)
			{
				_lockedOverlay.SetActive(false);
			}
		}
		else if (ControllerSpells.IsSpellLocked(_spellType))
		{
			_locked = true;

			if (_lockedOverlay != null)
			{
				_lockedOverlay.SetActive(true);
			}

			if (_anim != null)
			{
				_anim.Rewind();
			}
		} 

		UpdateCoolDown ();

		if( _spellIconRectTransform != null )
		{
			// The 1.4 pulse set in UpdateCoolDown shrinks at 3 per second, reaching 1 after about
			// 0.13 s; the 1.6 border pulse at 2.8 per second takes about 0.21 s.
			_spellIconScale = MathProject.Max( _spellIconScale - Time.deltaTime * 3.0f, 1.0f );
			_spellIconRectTransform.localScale = new Vector3( _spellIconScale, _spellIconScale, _spellIconScale );
		}

		if( _borderRectTransform != null )
		{
			_borderScale = MathProject.Max( _borderScale - Time.deltaTime * 2.8f, 1.0f );
			_borderRectTransform.localScale = new Vector3( _borderScale, _borderScale, _borderScale );
		}
	}











	/// <summary>
	/// Called from animation events with a sound group name; silent when no SoundFacade exists.
	/// </summary>
	public void PlaySoundFromAnimationEvent( string soundGroup )
	{
		if( SoundFacade._pExists )
		{
			SoundFacade._pInstance.PlayOneShotSFX( soundGroup, 0.0f);
		}
	}


	void OnDrag(PointerEventData data)
	{


	}

	/* spell castin */

	void DragEnd(PointerEventData data)
	{
		// These early returns also skip clearing _dragging and restoring the background colour.
		if( _locked )
		{
			return;
		}
		// If we are in the FTUE only allow using valid spells
		if ( ControllerFtue._pFtueActive && ! ControllerFtue._pInstance.AllowsSpellUse( _spellType ) )
		{
			return;
		}

		_dragging = false;

		if( _fxObject != null )
		{
			ObjectPoolProject.ReturnObjectToPool( GetObjectPoolFxFromSpellType(), _fxObject );
			_fxObject = null;

			if( SoundFacade._pExists && _audioLoop != null )
			{
				SoundFacade._pInstance.StopLoopingAudioByAudioSource( _audioLoop );
				_audioLoop = null;
			}

			// Casts only when the controller's dragged spell is this slot's type; an uncastable
			// spell plays the decline sound.
			if( ControllerSpells._pDraggedSpell == _pSpellType )
			{
				// cast the spell!
				if( _spell != null && _spell._pCanBeCast )
				{
					ControllerSpells._pDraggedSpellSlot = null;

					// Ground plane through the origin with normal up (y = 0); Raycast returns
					// false when the ray is parallel to it or points away, and then nothing is
					// cast.
					Plane plane = new Plane(Vector3.up, new Vector3(0.0f, 0.0f, 0.0f));
					Ray ray = Camera.main.GetComponent<Camera>().ScreenPointToRay(data.position);
					float distance;
					if (plane.Raycast(ray, out distance))
					{
						Vector3 worldpos = ray.GetPoint(distance);
						CastDraggedSpell( worldpos ); 
					}
				}
				else if( SoundFacade._pExists )
				{
                    SoundFacade._pInstance.PlayOneShotSFX( "GuiDecline", 0.0f);
				}
			}
		}

		if( _bgImage != null )
		{
			_bgImage.color = Color.white; // revert to original colour
		}

	}

	void DragStart(PointerEventData data)
	{

	}

	void PointerUp(PointerEventData data)
	{
		// A pointer release is treated the same as the pointer leaving the slot.
		PointerExit( data ); 
	}

	void PointerEnter(PointerEventData data)
	{

	}

	void PointerExit(PointerEventData data)
	{
	}

	void PointerClick(PointerEventData data)
	{
		if( _spell == null )
		{
			return;
		}

		// A spell that is already active ignores clicks, including the purchase path.
		if( _spell._pIsActive )
		{
			return;
		}

		if( _locked )
		{

			// If we are in the FTUE only allow unlockin valid spells
			if ( ControllerFtue._pFtueActive && ! ControllerFtue._pInstance.AllowsSpellPurchase( _spellType ) )
			{
				return;
			}

			// Unaffordable: play the fail sound, open the premium shop snapped to element 1 when
			// allowed and outside the FTUE, and report the missing gems with the spell's price.
			if( ! ControllerSpells.CanAffordSpell( _spellType ) )
			{
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0.0f);
				// if the user has premium permissions, default to opening the premium shop for gem purchases.
				if( GameFeaturePermissions.CheckPermission( eFeature.SHOP_PREMIUM ) && !ControllerFtue._pFtueActive
					&& Screen_PremiumShop._pInstance != null )
				{
					if( Screen_PremiumShop._OnSnapToElementIndex != null )
					{
						Screen_PremiumShop._OnSnapToElementIndex.Invoke(1);
					}
					
					Facades<ScreenFacade>.Instance.ShowPopupOverlay( Screen_PremiumShop._pInstance );
				}
				AnalyticsManager.OnGemsLacking(ControllerSpells.SpellPurchasePrice(_spellType), eEventReasonCurrencyHardSpend.SPELLS);
			}
			else
			{
				ControllerSpells.PurchaseSpell( _spellType, false );
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0.0f);
				HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
			}

			// A purchase click never casts in the same click; the next Update sees the unlock.
			return;
		}

		// If we are in the FTUE only allow using valid spells
		if ( ControllerFtue._pFtueActive && ! ControllerFtue._pInstance.AllowsSpellUse( _spellType ) )
		{
			return;
		}

		if( ! _spell._pCanBeCast )
		{
			return;
		}

		if( ControllerSpells._pInstance != null && ControllerSpells._pInstance._pSpellCastIsBlocked )
		{
			return;
		}

		if( SoundFacade._pExists )
		{
            SoundFacade._pInstance.PlayOneShotSFX( "GuiConfirm", 0.0f);
		}

		// A click cast has no target, so Vector3.zero is passed as the position.
		CastDraggedSpell( Vector3.zero );

		if( _anim != null )
		{
			// Stopping the unlock clip mid-play would leave the overlay up, so it is hidden
			// directly; any other clip is stopped and rewound so the click clip starts cleanly.
			if( _anim.IsPlaying( ANIM_CLIP_SPELL_UNLOCK ) )
			{
				_anim.Stop();
				if( _lockedOverlay != null ) 
				{
					_lockedOverlay.SetActive( false );
				}
			}
			else if( _anim.isPlaying )
			{
				_anim.Stop();
				_anim.Rewind();
			}

			_anim.Play( ANIM_CLIP_BUTTON_CLICK );
		}

		HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
	}


	/// <summary>
	/// Position is wrapped in an object array as the cast argument. EndCastImageSlide is scheduled
	/// by its name string, so renaming it stops the slide out.
	/// </summary>
	public void CastDraggedSpell( Vector3 position )
	{
		if( _locked )
		{
			return;
		}

		if( _spell == null )
		{
			return;
		}

		if( ! _spell._pCanBeCast )
		{
			return;
		}

		if( _topSlideImage != null )
		{
			_topSlideImage.SlideImageIn();
		}

		ControllerSpells.CastSpell( _spellType, new object[] { position } );
		Invoke( "EndCastImageSlide", 1.0f );
	}

	public void EndCastImageSlide()
	{
		if( _topSlideImage != null )
		{
			_topSlideImage.SlideImageOut();
		}
	}


	/// <summary>
	/// Pulse scales and prompt countdown, set in Awake and UpdateCoolDown and consumed by Update.
	/// </summary>
	private float _spellIconScale;
	private float _borderScale;
	private RectTransform _spellIconRectTransform;
	private float _promptCountdown;


	void UpdateCoolDown()
	{
		if( _coolDownFillImage == null )
		{
			return;
		}

		if( _spell == null )
		{
			return;
		}

		// The cast requires each spell that reports a duration to be a SpellTimed; while active
		// the fill is 1 minus active progress, so progress 0.25 shows 0.75.
		if( _spell._pHasDuration && _spell._pIsActive )
		{
			_coolDownFillImage.fillAmount = 1.0f - (((SpellTimed)_spell)._pActivePeriodNormalised);
			_spellIconImage.sprite = _spellIconInactive;
		}
		else
		{
			// The previous fill detects the frame the cooldown ends, e.g. 0.02 then 0, which sets
			// the pulse once rather than every ready frame.
			float oldAmount = _coolDownFillImage.fillAmount;

			_coolDownFillImage.fillAmount = _spell._pCoolDownPeriodNormalised;
			if( _coolDownFillImage.fillAmount <= 0.0f )
			{
				_spellIconImage.sprite = _spellIconActive;

				if( oldAmount > 0.0f )
				{
					_spellIconScale = 1.4f;
					_borderScale = 1.6f;
				}
			}
		}
	}


	
	/// <summary>
	/// Maps the spell type to its effect pool; unknown types log a warning and return NUM_POOLS.
	/// </summary>
	private ePooledObjects GetObjectPoolFxFromSpellType()
	{

		switch( _spellType )
		{
		case ControllerSpells.eSpells.SPAWN_RATE:
			return ePooledObjects.SPELL_FX_SPAWNRATE;

		case ControllerSpells.eSpells.SCALE_ENEMIES:
			return ePooledObjects.SPELL_FX_SCALEENEMIES;

		case ControllerSpells.eSpells.DOUBLE_COINS:
			return ePooledObjects.SPELL_FX_COINSx2;

		case ControllerSpells.eSpells.BEZERKER_MODE:
			return ePooledObjects.SPELL_FX_BEZERKER;

		default:
			Debug.LogWarning(DEBUG_LOG_PREFIX + "Spell Type unknown, so cant find pooled references: " + _spellType);
			break;
		}

		return ePooledObjects.NUM_POOLS;
	}
}
