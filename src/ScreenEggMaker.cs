/*
 * Runs the egg-crafting screen. While the player holds the love, happiness or silliness button,
 * each play of that button's animation spends dust and adds one matching ingredient to the current
 * egg. Update drives the canvas fade, the dust counter, ingredient adding, button states and three
 * stacked progress bars, but only once GameData and an egg are present. When the egg's total
 * clicks reach the finish threshold, the ingredient buttons lock and the craft button unlocks.
 * Craft or exit starts a fade-out that waits for the pressed button's animation and then returns
 * to the previous screen.
 */
using Hatchery;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Altanor;

public class ScreenEggMaker : ScreenBaseProject
{
#region Variables

	/// <summary>
	/// Set in Awake before the base Awake runs, so the instance exists as soon as the object wakes.
	/// </summary>
	static ScreenEggMaker			_instance = null;
	public static ScreenEggMaker	_pInstance					{ get { return _instance; }}

	const string					ANIM_NAME__CRAFT_BUTTON_PROMPT	= "HatcheryCraftButtonPrompt";
	/// <summary>
	/// Smoothing factor for moving the displayed bar values toward the egg's real click counts.
	/// </summary>
	const float						BARS_SMOOTHING_LAMBDA		= 0.1f;

	[SerializeField]
	private CanvasGroup				_canvasGroup				= null;
	[SerializeField]
	private TextMeshProUGUI			_txtDust					= null;
	[SerializeField]
	private TextMeshProUGUI			_txtCostL					= null;
	[SerializeField]
	private TextMeshProUGUI			_txtCostH					= null;
	[SerializeField]
	private TextMeshProUGUI			_txtCostS					= null;
	[SerializeField]
	private Animation				_animBtnLove				= null;
	[SerializeField]
	private Animation				_animBtnHappiness			= null;
	[SerializeField]
	private Animation				_animBtnSilliness			= null;
	[SerializeField]
	private Animation				_animBtnCraft				= null;
	[SerializeField]
	private Animation				_animBtnExit				= null;
	[SerializeField]
	private Button					_btnLove					= null;
	[SerializeField]
	private Button					_btnHappiness				= null;
	[SerializeField]
	private Button					_btnSilliness				= null;
	[SerializeField]
	private Button					_btnCraft					= null;
	[SerializeField]
	private RectTransform			_transBarLove				= null;
	[SerializeField]
	private RectTransform			_transBarHappiness			= null;
	[SerializeField]
	private RectTransform			_transBarSilliness			= null;
	[SerializeField]
	private RectTransform			_transBarsContainer			= null;

	/// <summary>
	/// True while the matching button is held; Update reads these flags to keep adding ingredients.
	/// </summary>
	private bool					_pointerDownLove			= false;
	private bool					_pointerDownHappiness		= false;
	private bool					_pointerDownSilliness		= false;
	/// <summary>
	/// Set by craft or exit; makes UpdateCanvas fade out instead of in.
	/// </summary>
	private bool					_exit						= false;
	private float					_alpha						= 0.0f;
	/// <summary>
	/// Seconds left before the fade-out starts, taken from the pressed button's animation length.
	/// </summary>
	private float					_fadeDelay					= 0.0f;
	private float					_smoothedClicksLove			= 0.0f;
	private float					_smoothedClicksHappiness	= 0.0f; 
	private float					_smoothedClicksSilliness	= 0.0f;

#endregion // Variables

#region Properties

	public float					_pAlpha						{ get { return _alpha; }}

	private Egg						_egg						= null;
	/// <summary>
	/// Setting an egg snaps the smoothed bar values to its current counts, so the bars do not
	/// animate from the previous egg's values; setting null leaves them unchanged.
	/// </summary>
	public Egg						_pEgg
	{
		get
		{
			return _egg;
		}
		set
		{
			_egg = value;

			if (_egg != null)
			{
				_smoothedClicksLove = _egg._pClicksLove;
				_smoothedClicksHappiness = _egg._pClicksHappiness;
				_smoothedClicksSilliness = _egg._pClicksSilliness;
			}
		}
	}
	
#endregion // Properties

#region Lifecycle
	
	protected override void			Awake						()
	{
		_instance = this;

		base.Awake ();
	}

	public override void			OnNewScreensRegistered		()
	{
		base.OnNewScreensRegistered ();

		AddLayer (ScreenLayerFtue2._pInstance);
	}

	protected override void			OnShowScreen				()
	{
		base.OnShowScreen ();

		_pointerDownLove = false;
		_pointerDownHappiness = false;
		_pointerDownSilliness = false;

		// Shows "--" as the cost when no GameData exists.
		string dustCost = GameData._pInstance != null ? GameData._pInstance._pEggMakerDustPerClick.ToString() : "--";
		_txtCostL?.SetText (dustCost);
		_txtCostH?.SetText (dustCost);
		_txtCostS?.SetText (dustCost);
		SetButtonInteractivity ();

		// Resets the fade so each showing fades in from transparent.
		_exit = false;
		_alpha = 0.0f;
		_fadeDelay = 0.0f;

		UpdateCanvas ();
		UpdateBars ();
		
	}

	protected override void			OnExitScreen				()
	{
		base.OnExitScreen ();

		// With no egg, Update returns early and the screen stops changing.
		_pEgg = null;
	}

	protected override void			Update						()
	{
		base.Update ();

		if (GameData._pInstance == null)
		{
			return;
		}

		// Without an egg even the fade is skipped, so the canvas keeps its last alpha.
		if (_pEgg == null)
		{
			return;
		}

		UpdateCanvas ();

		_txtDust.SetText (ControllerCurrency._pDusts.ToString ("N0"));

		bool playedAnim = false;
		ulong ingredientsAdded = 0;
		// Every button is gated on affording one click's cost, checked once before any dust is
		// spent this frame.
		bool playFX = ControllerCurrency._pDusts >= GameData._pInstance._pEggMakerDustPerClick;

		if (_pointerDownLove && playFX && _animBtnLove != null) 
		{
			// Adding only while the animation is not playing paces a held button to one ingredient
			// per animation length.
			if (!_animBtnLove.isPlaying)
			{
				_animBtnLove.Play ();
				playedAnim = true;

				_pEgg?.AddCraftingIngredient(Egg.eCraftingIngredient.LOVE, 1);
				ingredientsAdded++;
			}
		}

		if (_pointerDownHappiness && playFX && _animBtnHappiness != null) 
		{
			if (!_animBtnHappiness.isPlaying)
			{
				_animBtnHappiness.Play ();
				playedAnim = true;

				_pEgg?.AddCraftingIngredient(Egg.eCraftingIngredient.HAPPINESS, 1);
				ingredientsAdded++;
			}
		}

		if (_pointerDownSilliness && playFX && _animBtnSilliness != null) 
		{
			if (!_animBtnSilliness.isPlaying)
			{
				_animBtnSilliness.Play ();
				playedAnim = true;

				_pEgg?.AddCraftingIngredient(Egg.eCraftingIngredient.SILLINESS, 1);
				ingredientsAdded++;
			}
		}

		// Charges once for each button that fired this frame, matching the one ingredient each
		// fired button added.
		if (playedAnim)
		{
			ControllerCurrency.DustsRemove(GameData._pInstance._pEggMakerDustPerClick * ingredientsAdded, eEventReasonCurrencySoftSpend.UPGRADES);

			// Reaching the threshold releases all held buttons, so no more ingredients are added.
			if (GetClicksTotal() >= GameData._pInstance._pEggMakerClicksToFinish)
			{
				_pointerDownLove = false;
				_pointerDownHappiness = false;
				_pointerDownSilliness = false;
			}
		}

		SetButtonInteractivity ();
		UpdateBars ();

	}

#endregion // Lifecycle

#region Functions

	private void					UpdateCanvas				()
	{
		if (_exit)
		{
			// Exit waits out _fadeDelay, then fades at 4 per second, so the fade takes 0.25 s.
			// Once alpha is 0 and both the facade and the hatchery screen exist, it returns to the
			// previous screen.
			_fadeDelay = Mathf.Max (_fadeDelay - Time.deltaTime, 0.0f);
			if (_fadeDelay == 0.0f)
			{
				_alpha = Mathf.Clamp01 (_alpha - Time.deltaTime * 4.0f);
				if (_alpha <= 0.0f && Facades<ScreenFacade>.Instance != null && ScreenHatchery._pInstance != null)
				{
					Facades<ScreenFacade>.Instance.ShowPreviousScreen (null);
				}
			}
		}
		else
		{
			_alpha = Mathf.Clamp01 (_alpha + Time.deltaTime * 4.0f);
		}

		if (_canvasGroup != null && _canvasGroup.alpha != _alpha)
		{
			_canvasGroup.alpha = _alpha;
		}
	}

	private void					SetButtonInteractivity		()
	{
		if (GameData._pInstance != null)
		{
			bool craftInteractable = GetClicksTotal() >= GameData._pInstance._pEggMakerClicksToFinish;
			bool iconsInteractable = ControllerCurrency._pDusts >= GameData._pInstance._pEggMakerDustPerClick;

			// The inequality check means the prompt animation plays only when the craft button
			// changes to interactable, not every frame.
			if (_btnCraft != null && _btnCraft.interactable != craftInteractable)
			{
				_btnCraft.interactable = craftInteractable;
				if (_btnCraft.interactable)
				{
					_btnCraft.GetComponent<Animation>()?.Play(ANIM_NAME__CRAFT_BUTTON_PROMPT);
				}
			}

			if (_btnLove != null)
			{
				// Ingredient buttons lock once crafting is available or dust falls below one
				// click's cost.
				_btnLove.interactable = !craftInteractable && iconsInteractable;
			}

			if (_btnHappiness != null)
			{
				_btnHappiness.interactable = !craftInteractable && iconsInteractable;
			}

			if (_btnSilliness != null)
			{
				_btnSilliness.interactable = !craftInteractable && iconsInteractable;
			}
		}
	}

	private void					UpdateBars					()
	{
		if (_pEgg != null)
		{
			// The smoothed values move toward the egg's counts through LambdaApproach on each
			// call; this runs from OnShowScreen and from each Update.
			_smoothedClicksLove = MathHelper.LambdaApproach (_smoothedClicksLove, _pEgg._pClicksLove, BARS_SMOOTHING_LAMBDA);
			_smoothedClicksHappiness = MathHelper.LambdaApproach(_smoothedClicksHappiness, _pEgg._pClicksHappiness, BARS_SMOOTHING_LAMBDA);
			_smoothedClicksSilliness = MathHelper.LambdaApproach(_smoothedClicksSilliness, _pEgg._pClicksSilliness, BARS_SMOOTHING_LAMBDA);
		}

		if (GameData._pInstance == null)
		{
			return;
		}

		// The bar transforms are not null-checked here.
		float fillAmountLove = _smoothedClicksLove / GameData._pInstance._pEggMakerClicksToFinish;
		float fillAmountHappiness = _smoothedClicksHappiness / GameData._pInstance._pEggMakerClicksToFinish;
		float fillAmountSilliness = _smoothedClicksSilliness / GameData._pInstance._pEggMakerClicksToFinish;

		// Height is 1 plus the container height scaled by progress: with a 300-unit container, 30
		// clicks to finish and 10 love clicks, the love bar is 101 units tall.
		float heightLove = 1 + _transBarsContainer.rect.height * fillAmountLove;
		float heightHappiness = 1 + _transBarsContainer.rect.height * fillAmountHappiness;
		float heightSilliness = 1 + _transBarsContainer.rect.height * fillAmountSilliness;

		_transBarLove.sizeDelta = new Vector2(_transBarLove.sizeDelta.x, heightLove);
		// All three bars take the love bar's width.
		_transBarHappiness.sizeDelta = new Vector2(_transBarLove.sizeDelta.x, heightHappiness);
		_transBarSilliness.sizeDelta = new Vector2(_transBarLove.sizeDelta.x, heightSilliness);

		_transBarLove.localPosition = Vector3.up * 0;
		// Bars stack upward: happiness starts at the top of love, and silliness at the top of
		// both.
		_transBarHappiness.localPosition = Vector3.up * heightLove;
		_transBarSilliness.localPosition = Vector3.up * (heightLove + heightHappiness);
	}

	/// <summary>
	/// Sums the three ingredient counts, or returns 0 with no egg; callers compare this against the
	/// finish threshold.
	/// </summary>
	int									GetClicksTotal				()
	{
		if (_pEgg == null) 
		{
			return 0;
		}
		int lc = _pEgg._pClicksLove;
		int hc = _pEgg._pClicksHappiness;
		int sc = _pEgg._pClicksSilliness;
		return lc + hc + sc;
	}

#endregion // Functions

#region Callbacks

	protected override void			OnDeviceBackButtonPressed	(ref bool isHandled)
	{
		// Leaves the back press alone if another handler already took it; otherwise exits as the
		// exit button would and marks the press handled.
		if (isHandled)
		{
			return;
		}

		OnBtnExit();
		isHandled = true;
	}

	public void						onPointerDownLove			(BaseEventData baseEventData)
	{
		// A press registers as held only if the button was interactable at that moment; releasing
		// clears it.
		_pointerDownLove = _btnLove != null && _btnLove.interactable;
	}

	public void						onPointerUpLove				(BaseEventData baseEventData)
	{
		_pointerDownLove = false;
	}

	public void						onPointerDownHappiness		(BaseEventData baseEventData)
	{
		_pointerDownHappiness = _btnHappiness != null && _btnHappiness.interactable;
	}

	public void						onPointerUpHappiness		(BaseEventData baseEventData)
	{
		_pointerDownHappiness = false;
	}

	public void						onPointerDownSilliness		(BaseEventData baseEventData)
	{
		_pointerDownSilliness = _btnSilliness != null && _btnSilliness.interactable;
	}

	public void						onPointerUpSilliness		(BaseEventData baseEventData)
	{
		_pointerDownSilliness = false;
	}

	public void						OnBtnCraft					()
	{
		// The fade-out waits for the craft button's animation; the egg finishes crafting with
		// rarity NONE and the selected nest leaves crafting mode.
		_fadeDelay = PlayButtonAnimation(_animBtnCraft);

		if (_pEgg != null)
		{
			_pEgg.FinishCraftingAndStartBrooding(GameDefines.eRarity.NONE);
		}

		if (NestCarousel._pInstance != null && NestCarousel._pInstance._pSelectedNest != null)
		{
			NestCarousel._pInstance._pSelectedNest._pIsInCraftingMode = false;
		}

		_exit = true;
	}

	public void						OnBtnExit					()
	{
		// Same exit path as craft, but the egg is left unfinished.
		_fadeDelay = PlayButtonAnimation (_animBtnExit);

		if (NestCarousel._pInstance != null && NestCarousel._pInstance._pSelectedNest != null)
		{
			NestCarousel._pInstance._pSelectedNest._pIsInCraftingMode = false;
		}

		_exit = true;
	}

	public void						OnBtnForest					()
	{
		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME, null);
	}

	public void						OnBtnHatchery				()
	{
		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.HATCHERY, null);
	}
	public void						OnBtnEggMaker				()
	{
		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.EGG_MAKER, null);
	}

	public void						OnBtnNursery				()
	{
		ControllerLocation._pInstance.RequestChangeToLocation (ControllerLocation.eLocation.NURSERY, null);
	}
#endregion // Callbacks
}
