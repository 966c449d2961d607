/*
 * An offer popup for one creature level that the player can take by paying _pChestGemCost gems or
 * by watching a rewarded video, or refuse. Both gems and a completed video lead to RewardPlayer.
 * RewardPlayer grants once per show, either by handing the level to Screen_NommieCollect or by
 * granting directly. Update hides the video button while the internet is not verified or after a
 * video was found not ready. Update also fades the container in while _showScreen is set and out
 * once it is cleared, then ends the flow. Analytics events are sent when the popup is shown and
 * for each button.
 */
using PrinoLix.Ads;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Screen_NommieOffer : ScreenBaseProject
{
	public static Screen_NommieOffer _pInstance
	{
		get
		{
			return Screen_NommieOffer._instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Screen_NommieOffer._instance = this;
		if (this._pfxStars != null)
		{
			this._pfxStars.gameObject.SetActive(false);
			this._pfxStars.Stop();
		}
	}

	public void SetLevel(int level)
	{
		this._nommieLevel = level;
		this._displayLevel = level + 1;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		this._showScreen = true;
		// Both flags are reset on every show, so a new offer can award again and the video button
		// can reappear.
		this._awarded = false;
		this._hasRVNotReady = false;
		if (this._containerCanvasGroup != null)
		{
			this._containerCanvasGroup.alpha = 0f;
		}
		if (GameData._pInstance != null)
		{
			if (this._largeNommieLevelText != null)
			{
				this._largeNommieLevelText.text = this._displayLevel.ToString();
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
		if (this._txtCostGems != null)
		{
			this._txtCostGems.text = GameData._pInstance._pChestGemCost.ToString();
		}
		AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, null);
	}

	protected override void Update()
	{
		base.Update();
		if (InternetReachabilityVerifier.Instance != null)
		{
			this._hasInternet = (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified);
		}
		// The video button is hidden and disabled unless the internet is verified and no not-ready
		// video was reported. _hasInternet starts false and keeps its last value while the
		// verifier is absent.
		this._videoButtonCanvas.alpha = ((this._hasInternet && !this._hasRVNotReady) ? 1f : 0f);
		this._videoButton.interactable = (this._hasInternet && !this._hasRVNotReady);
		if (this._rays1Rect != null)
		{
			this._rays1Rect.Rotate(0f, 0f, this._rotateSpeed * Time.deltaTime);
		}
		if (this._rays2Rect != null)
		{
			this._rays2Rect.Rotate(0f, 0f, -this._rotateSpeed * 0.5f * Time.deltaTime);
		}
		if (this._containerCanvasGroup != null)
		{
			if (this._showScreen)
			{
				this._containerCanvasGroup.alpha = Mathf.MoveTowards(this._containerCanvasGroup.alpha, 1f, 4f * Time.deltaTime);
				return;
			}
			// Unlike the collect screen, the fade-out starts at once, with no wait for a button
			// animation.
			this._containerCanvasGroup.alpha = Mathf.MoveTowards(this._containerCanvasGroup.alpha, 0f, 4f * Time.deltaTime);
			if (MathProject.Approximately(this._containerCanvasGroup.alpha, 0f))
			{
				this.EndFlow(null);
			}
		}
	}

	public void OnRefusePressed()
	{
		// Refusing only starts the fade-out. Nothing is granted or charged.
		this._showScreen = false;
		if (this._btnRefuseAnim != null)
		{
			this._btnRefuseAnim.Play();
		}
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
		}
		AnalyticsManager.OnAdPopupClicked("free_nommie_purchase", "close", null);
	}

	public void OnPayWithGemsPressed()
	{
		if (this._btnGemsAnim != null)
		{
			this._btnGemsAnim.Play();
		}
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
		}
		if (GameData._pInstance == null)
		{
			return;
		}
		// With too few gems, the screen logs the shortfall and plays the fail sound. If the
		// premium shop feature is permitted, it opens the shop snapped to element index 1. The
		// offer stays open.
		if (ControllerCurrency._pGems < GameData._pInstance._pChestGemCost)
		{
			AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.AD_PRESENT);
			SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0f, null, null, "SoundSpawnBehaviourBase");
			if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
			{
				if (Screen_PremiumShop._pInstance != null && Screen_PremiumShop._OnSnapToElementIndex != null)
				{
					Screen_PremiumShop._OnSnapToElementIndex(1);
				}
				Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance, null, null);
			}
			return;
		}
		SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0f, null, null, "SoundSpawnBehaviourBase");
		// The gems are removed before the reward. RewardPlayer is told no video was watched.
		ControllerCurrency.GemsRemove(GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.AD_PRESENT);
		this.RewardPlayer(false);
		AnalyticsManager.OnAdPopupClicked("free_nommie_purchase", "hard_currency", null);
	}

	public void AdGiftClicked()
	{
		if (this._btnAdAnim != null)
		{
			this._btnAdAnim.Play();
		}
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect", 0f, null, null, "SoundSpawnBehaviourBase");
		}
		AnalyticsManager.OnAdPopupClicked("free_nommie_purchase", "watch_ad", null);
		// If the video is not ready, or GameData forces the no-ad path, the screen marks it not
		// ready, which hides the video button on the next Update. It then opens the no-advert
		// popup unless that popup is already showing. When AdFacade has no instance, this check is
		// skipped and the video is requested anyway.
		if (AdFacade._pInstance != null && (!AdFacade._pInstance._pRewardVideoReady || GameData._pInstance._forceNoAdFoundProcedure))
		{
			this._hasRVNotReady = true;
			if (Screen_NoAdvert._pInstance != null && !Screen_NoAdvert._pInstance._pIsShowing)
			{
				Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance, null, null);
			}
			return;
		}
		// OnRewardVideoContinue receives the result of the video.
		ProjectAdFacade._pInstance.ShowRewardVideo(this.OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
	}

	private void OnRewardVideoContinue(bool rewarded)
	{
		// A video that was skipped or failed grants nothing, and the offer stays open.
		if (rewarded)
		{
			this.RewardPlayer(true);
		}
	}

	/// <summary>
	/// Closes the no-advert popup if it is showing, then rewards without a video. The _awarded
	/// guard still limits this to one grant.
	/// </summary>
	private void OnNoAdClaimedPressed()
	{
		if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing)
		{
			Screen_NoAdvert._pInstance.EndFlow(null);
		}
		this.RewardPlayer(false);
	}

	/// <summary>
	/// _awarded makes this run at most once per show, whichever of gems, a watched video or the
	/// no-ad claim triggers it.
	/// </summary>
	private void RewardPlayer(bool watchedAdd = true)
	{
		if (this._awarded)
		{
			return;
		}
		this._awarded = true;
		// Clearing _showScreen makes Update fade the offer out and end its flow.
		this._showScreen = false;
		// The collect screen grants the creature when it is collected; only without that screen
		// is it granted here, so it is given once.
		if (Screen_NommieCollect._pInstance == null)
		{
			MergeManager._pInstance.ShopRewardNom(this._nommieLevel, false);
		}
		else
		{
			// Resetting the flag makes the collect screen grant through ShopRewardNom rather than
			// the timed-gift path.
			Screen_NommieCollect._cameFromTimedGift = false;
			Screen_NommieCollect._pInstance.SetLevel(this._nommieLevel);
			Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NommieCollect._pInstance, null, null);
		}
	}

	/// <summary>
	/// This placement name is sent with the shown event and the video request. The click events
	/// pass the same text as a literal.
	/// </summary>
	private const string ANALYTICS_AD_PLACEMENT = "free_nommie_purchase";

	private const string ANALYTICS_AD_LOCATION = "main_screen";

	private static Screen_NommieOffer _instance;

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
	private Animation _btnRefuseAnim;

	[SerializeField]
	private Animation _btnAdAnim;

	[SerializeField]
	private Animation _btnGemsAnim;

	[SerializeField]
	private Animation _animation;

	[SerializeField]
	private ParticleSystem _pfxStars;

	[SerializeField]
	private TextMeshProUGUI _txtCostGems;

	[SerializeField]
	private CanvasGroup _videoButtonCanvas;

	[SerializeField]
	private Button _videoButton;

	/// <summary>
	/// Set by RewardPlayer, and reset only in OnShowScreen.
	/// </summary>
	private bool _awarded;

	private bool _showScreen;

	private float _rotateSpeed = 50f;

	private int _nommieLevel;

	private int _displayLevel;

	private bool _hasInternet;

	/// <summary>
	/// Set when a video was found not ready. It keeps the video button hidden until the next show.
	/// </summary>
	private bool _hasRVNotReady;
}
