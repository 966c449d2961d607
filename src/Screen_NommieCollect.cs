/*
 * A popup that shows a creature of one level, fades in, spins two ray images, and grants that
 * creature when its collect button is pressed. SetLevel must run before the screen is shown,
 * because OnShowScreen reads the stored level to pick the text, sprite and colours. Pressing
 * collect clears _showScreen. Update then waits out the button animation, fades the container to
 * zero and ends the flow. The static _cameFromTimedGift flag, set by whoever opens the screen,
 * picks which MergeManager grant is used. The static _OnRewardGiven callback is invoked after the
 * grant.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Screen_NommieCollect : ScreenBaseProject
{
	public static Screen_NommieCollect _pInstance
	{
		get
		{
			return Screen_NommieCollect._instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The static instance is overwritten on every Awake, so the most recent one is the one
		// _pInstance returns.
		Screen_NommieCollect._instance = this;
		if (this._pfxStars != null)
		{
			this._pfxStars.gameObject.SetActive(false);
			this._pfxStars.Stop();
		}
	}

	public void SetLevel(int level)
	{
		this._nommieLevel = level;
		// The shown number is one-based: level 0 is displayed as "1".
		this._displayLevel = level + 1;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		this._showScreen = true;
		if (this._containerCanvasGroup != null)
		{
			// Starting at zero lets Update fade the container in from fully transparent.
			this._containerCanvasGroup.alpha = 0f;
		}
		if (GameData._pInstance != null)
		{
			if (this._largeNommieLevelText != null)
			{
				this._largeNommieLevelText.text = this._displayLevel.ToString();
				this._largeNommieLevelText.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(this._nommieLevel);
				// The underlay colour is set on the material assigned on the line above, so the
				// order of these two lines matters. The mesh padding is refreshed afterwards so
				// the underlay is not clipped.
				this._largeNommieLevelText.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, GameData._pInstance.GetMonsterColourBG(this._nommieLevel));
				this._largeNommieLevelText.UpdateMeshPadding();
			}
			if (this._largeNommieImage != null)
			{
				this._largeNommieImage.sprite = GameData._pInstance.GetMonsterIconSprite(this._nommieLevel);
			}
			if (this._largeNommieLevel != null)
			{
				this._largeNommieLevel.color = GameData._pInstance.GetMonsterColour(this._nommieLevel);
			}
		}
		if (this._pfxStars != null)
		{
			this._pfxStars.gameObject.SetActive(true);
			this._pfxStars.Play();
		}
		if (this._animation != null)
		{
			this._animation.Play("NommieCollect");
		}
	}

	protected override void Update()
	{
		base.Update();
		if (this._rays1Rect != null)
		{
			this._rays1Rect.Rotate(0f, 0f, this._rotateSpeed * Time.deltaTime);
		}
		if (this._rays2Rect != null)
		{
			// The second ray layer turns the other way at half speed. With _rotateSpeed 50 it
			// turns at -25 degrees per second.
			this._rays2Rect.Rotate(0f, 0f, -this._rotateSpeed * 0.5f * Time.deltaTime);
		}
		if (this._containerCanvasGroup != null)
		{
			if (this._showScreen)
			{
				// At 4 per second a fade from 0 to 1 takes 0.25 s. The return skips the fade-out
				// branch while the screen is showing.
				this._containerCanvasGroup.alpha = Mathf.MoveTowards(this._containerCanvasGroup.alpha, 1f, 4f * Time.deltaTime);
				return;
			}
			// The delay counts down from the button animation length and is clamped at 0, so the
			// exact equality check below is reached.
			this._fadeDelay = Mathf.Max(this._fadeDelay - Time.deltaTime, 0f);
			if (this._fadeDelay == 0f)
			{
				this._containerCanvasGroup.alpha = Mathf.MoveTowards(this._containerCanvasGroup.alpha, 0f, 4f * Time.deltaTime);
				if (MathProject.Approximately(this._containerCanvasGroup.alpha, 0f))
				{
					this.EndFlow(null);
				}
			}
		}
	}

	public void OnCollectPressed()
	{
		// This guard ignores presses once fading out, so the creature is granted only once per
		// show.
		if (!this._showScreen)
		{
			return;
		}
		this._showScreen = false;
		// The value PlayButtonAnimation returns becomes the wait before the fade-out starts in
		// Update.
		this._fadeDelay = this.PlayButtonAnimation(this._btnCollectAnim);
		// Screen_NommieOffer sets this flag to false before showing the screen, which sends the
		// grant through ShopRewardNom.
		if (Screen_NommieCollect._cameFromTimedGift)
		{
			MergeManager._pInstance.TimedGiftRewardNom(this._nommieLevel, eEventReasonNomCreate.ADS);
		}
		else
		{
			MergeManager._pInstance.ShopRewardNom(this._nommieLevel, true);
		}
		if (Screen_NommieCollect._OnRewardGiven != null)
		{
			Screen_NommieCollect._OnRewardGiven.Invoke();
		}
	}

	private static Screen_NommieCollect _instance;

	/// <summary>
	/// A static flag read on collect to choose the timed-gift grant over the shop grant. It stays
	/// at its last value until a caller changes it.
	/// </summary>
	public static bool _cameFromTimedGift = false;

	[SerializeField]
	private CanvasGroup _containerCanvasGroup;

	[SerializeField]
	private Image _largeNommieImage;

	[SerializeField]
	private Image _largeNommieLevel;

	[SerializeField]
	private TextMeshProUGUI _largeNommieLevelText;

	[SerializeField]
	private RectTransform _rays1Rect;

	[SerializeField]
	private RectTransform _rays2Rect;

	[SerializeField]
	private Animation _btnCollectAnim;

	[SerializeField]
	private Animation _animation;

	[SerializeField]
	private ParticleSystem _pfxStars;

	private bool _showScreen;

	private float _fadeDelay;

	private float _rotateSpeed = 50f;

	private int _nommieLevel;

	private int _displayLevel;

	/// <summary>
	/// An optional static listener, invoked after every grant made by this screen.
	/// </summary>
	public static System.Action _OnRewardGiven;
}
