/*
 * Fills one bundle offer panel from a Bundle and buys that bundle when its button is pressed. The
 * panel shows a title, a countdown, two prices, a multiplier and one row per reward. Setup must
 * run first: it stores the bundle and works out whether it is the current welcome bundle or the
 * super bundle, and both Update and BtnOnLevelBundlePurchase rely on those values. Update keeps
 * the countdown live every frame. A successful purchase spawns reward effects from the reward
 * rows, reports analytics and schedules RemoveBundle, which asks ControllerBundles to drop the
 * offer.
 */
using PrinoLix.Purchasing;
using GameDefines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelBundleSlot : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "[LevelBundleSlot] ";

    private const string LEVEL_BUNDLE_WELCOME_TEXT = "WELCOME_OFFER_TITLE";
    private const string LEVEL_BUNDLE_EVEN_BETTER_TEXT = "WELCOME_OFFER_EVEN_BETTER_NOBRACKETS";
    private const string LEVEL_BUNDLE_TITLE_NODE = "LEVEL_BUNDLE_TITLE";
    private const string LEVEL_BUNDLE_EARNINGS_NODE = "LEVEL_BUNDLE_EARNINGS";

    /// <summary>
    /// Layout constants: a four-reward bundle uses the smaller scale and the larger left shift, and
    /// every other count uses the three-reward values (see the end of Setup).
    /// </summary>
    private const float BUNDLE_SCALE_FOR_FOUR = 0.78f;
    private const float BUNDLE_SCALE_FOR_THREE = 0.9f;
    private const float BUNDLE_X_OFFSET_FOR_FOUR = -145.0f;
    private const float BUNDLE_X_OFFSET_FOR_THREE = -47.0f;

    /// <summary>
    /// Rows for each reward kind, matched to rewards by _pBundleItem. The purchase effects also
    /// read entries 0, 1, 2 and 5 directly, so the inspector order matters there.
    /// </summary>
    [SerializeField]
    private LevelBundleUIElement[] _levelBundleUIElements;

    [SerializeField] private TMP_Text _levelBundleTimer;
    [SerializeField] private TMP_Text _levelBundleTitle;
    [SerializeField] private GameObject _levelBundleObj;
    [SerializeField] private TMP_Text _levelBundleCost;
    [SerializeField] private TMP_Text _levelBundlePrevCost;
    [SerializeField] private TMP_Text _levelBundleValue;

    [SerializeField] private TMP_Text _titleEvenBetterText;
    [SerializeField] private Image _panelImage;

    [SerializeField] private Animation _levelBundleButtonAnim;

    [SerializeField] private Animation _purchasedAnim;
    [SerializeField] private RectTransform _levelBundleContents;

    [SerializeField] private GameObject _evenBetterStar;

    private Camera _uiCamera;
    private Bundle _bundle;
    private bool _hasBeenPurchased = false;
    /// <summary>
    /// Both flags come from reference equality in Setup, not from a field on the bundle.
    /// </summary>
    private bool _isWelcomeBundle = false;
    private bool _isSuperBundle = false;

    public void Setup(Bundle bundle)
    {
        //Validate Parameters
        if (bundle == null)
        {
            return;
        }

        if (ControllerBundles._pInstance == null)
        {
            return;
        }

        //Validate Game Data
        if (GameData._pInstance == null)
        {
            return;
        }

        if (GameData._pInstance._bundles == null)
        {
            return;
        }

        if (GameData._pInstance._bundles._pSuperBundleInGame == null)
        {
            return;
        }

        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _bundle = bundle;
        // A bundle equal to the controller's current welcome bundle gets the welcome countdown and
        // no level title. A bundle equal to the in-game super bundle shows its multiplier as a
        // percentage.
        _isWelcomeBundle = _bundle == ControllerBundles._pInstance._pCurrentWelcomeBundle;
        _isSuperBundle = _bundle == GameData._pInstance._bundles._pSuperBundleInGame;

        // The star, subtitle and title toggles are reset only when a star object is assigned;
        // panels without one keep whatever state the prefab has.
        if(_evenBetterStar != null)
        {
            _evenBetterStar?.SetActive(false);

            if (_titleEvenBetterText != null)
            {
                _titleEvenBetterText.gameObject.SetActive(false);
            }

            if (_levelBundleTitle != null)
            {
                _levelBundleTitle.gameObject.SetActive(true);
            }


            if (_isWelcomeBundle == true)
            {
                // Only the second welcome bundle shows the star and the "even better" subtitle,
                // and the plain title is hidden whenever that subtitle is visible.
                _evenBetterStar?.SetActive(_bundle == GameData._pInstance._bundles._pWelcomeBundle2InGame);

                if (_titleEvenBetterText != null)
                {
                    _titleEvenBetterText.gameObject.SetActive(_bundle == GameData._pInstance._bundles._pWelcomeBundle2InGame);

                    if (_levelBundleTitle != null)
                    {
                        _levelBundleTitle.gameObject.SetActive(!_titleEvenBetterText.gameObject.activeSelf);
                    }
                }

            }

        }

        if(_panelImage != null)
        {
            _panelImage.enabled = true;
        }

        if (_levelBundleTimer != null)
        {
            // Welcome bundles share one global expiry string, while other bundles ask for their
            // own expiry. Update repeats this same choice every frame.
            _levelBundleTimer.text = _isWelcomeBundle == true ? ControllerBundles._pTimeTillWelcomeExpire : ControllerBundles.GetLevelBundleExpiryTime(_bundle);
        }

        string currencySymbol = "£";
        string levelUpTitle;

        if (_isWelcomeBundle == false && _isSuperBundle == false && _levelBundleTitle != null)
        {
            // The localised title has "(X)" replaced with the bundle's forest level, so at level 7
            // the title shows "7" where "(X)" was.
            levelUpTitle = LocalisationFacade.Instance.GetString(LEVEL_BUNDLE_TITLE_NODE).Replace("(X)", _bundle._pForestLevel.ToString());

            if (_levelBundleTitle.text != levelUpTitle)
            {
                _levelBundleTitle.text = levelUpTitle;
            }
        }

        string poundPriceString = currencySymbol + "INVALID";
        string poundPostPriceString = currencySymbol + "INVALID";

        if (PurchaseFacade._pInstance != null && _bundle != null)
        {
            ProductInfo productInfo = PurchaseFacade._pInstance.GetProductInfo(_bundle._pProductId) as ProductInfo;

            if (productInfo != null)
            {
                poundPriceString = productInfo._pPriceString;
                // The second price is the price times one plus _pTimesValue, shown with two
                // decimals and no symbol: 2.99 with a value of 3 gives 2.99 + 8.97 = "11.96".
                poundPostPriceString = (productInfo._pPrice + (productInfo._pPrice * _bundle._pTimesValue)).ToString("N2");
            }
        }

        // Texts are assigned only when they differ, so calling Setup again with the same bundle
        // leaves the labels alone.
        if (_levelBundleCost != null && _levelBundleCost.text != poundPriceString)
        {
            _levelBundleCost.text = poundPriceString;
        }

        if (_levelBundlePrevCost != null && _levelBundlePrevCost.text != poundPostPriceString)
        {
            _levelBundlePrevCost.text = poundPostPriceString;
        }

        string timesValue = string.Empty;

        if (_levelBundleValue != null)
        {
            if (_isSuperBundle == true)
            {
                // For the super bundle the value is multiplied by 10 before it is formatted as a
                // percentage, so a value of 5 is passed as 50.
                timesValue = GlobalDefines.PercentageToFormattedString(_bundle._pTimesValue * 10);
            }
            else
            {
                // Other bundles show the raw value with an "x" suffix; for example, 3 becomes
                // "3x".
                timesValue = _bundle._pTimesValue.ToString() + "x";
            }


            if (_levelBundleValue.text != timesValue)
            {
                _levelBundleValue.text = timesValue;
            }
        }


        if (_bundle._pRewards != null && _levelBundleUIElements != null)
        {
            // Every row is hidden first, so rows for reward kinds the bundle lacks stay hidden.
            foreach (LevelBundleUIElement levelBundleUIElement in _levelBundleUIElements)
            {
                levelBundleUIElement._pElementObj.SetActive(false);
            }

            for (int i = 0; i < _bundle._pRewards.Length; i++)
            {

                LevelBundleUIElement currentElement = null;

                // The search does not stop at a match, so if two rows share a bundle item the last
                // one wins. A reward with no row is skipped.
                for (int p = 0; p < _levelBundleUIElements.Length; p++)
                {
                    if (_levelBundleUIElements[p]._pBundleItem == _bundle._pRewards[i]._pBundleItem)
                    {
                        currentElement = _levelBundleUIElements[p];
                    }
                }

                if (currentElement != null)
                {
                    string timeText;

                    currentElement._pElementObj.SetActive(true);

                    // Counted rewards show their raw value, and earnings show the value formatted
                    // as hours plus a localised suffix. Any other item shows its row with the text
                    // left as it was.
                    switch (_bundle._pRewards[i]._pBundleItem)
                    {
                        case ControllerBundles.eBundleItem.NO_ADS:
                        case ControllerBundles.eBundleItem.REGULAR_GIFT:
                        case ControllerBundles.eBundleItem.GEMS:
                        case ControllerBundles.eBundleItem.PREMIUM_GIFT:
                            currentElement._pElementText.text = _bundle._pRewards[i]._pValue.ToString();
                            break;
                        case ControllerBundles.eBundleItem.EARNINGS:
                            timeText = LocalisationFacade.Instance.GetString(LEVEL_BUNDLE_EARNINGS_NODE);

                            currentElement._pElementText.text = GlobalDefines.HoursToFormattedString(_bundle._pRewards[i]._pValue) + " " + timeText;
                            break;
                        default: break;
                    }

                }
            }

            // Exactly four rewards get the tighter layout; three, five or any other count get the
            // three-reward offset and scale.
            if (_bundle._pRewards.Length == 4)
            {
                _levelBundleContents.anchoredPosition = new Vector2(BUNDLE_X_OFFSET_FOR_FOUR, _levelBundleContents.anchoredPosition.y);
                _levelBundleContents.transform.localScale = Vector3.one * BUNDLE_SCALE_FOR_FOUR;
            }
            else
            {
                _levelBundleContents.anchoredPosition = new Vector2(BUNDLE_X_OFFSET_FOR_THREE, _levelBundleContents.anchoredPosition.y);
                _levelBundleContents.transform.localScale = Vector3.one * BUNDLE_SCALE_FOR_THREE;
            }
        }

        // The subtitle joins two localised strings with a space and is written on every Setup,
        // even when the subtitle is hidden.
        string evenBetterText = LocalisationFacade.Instance.GetString(LEVEL_BUNDLE_EVEN_BETTER_TEXT) + " " + LocalisationFacade.Instance.GetString(LEVEL_BUNDLE_WELCOME_TEXT);

        if (_titleEvenBetterText != null && !string.IsNullOrEmpty(evenBetterText))
        {
            _titleEvenBetterText.text = evenBetterText;
        }
    }

    private void Update()
    {
        // Does nothing until Setup has stored a bundle.
        if (_bundle == null)
        {
            return;
        }

        if (ControllerBundles._pInstance == null)
        {
            return;
        }

        if (_isWelcomeBundle == true)
        {
            if (_levelBundleTimer != null)
            {
                _levelBundleTimer.text = ControllerBundles._pTimeTillWelcomeExpire;
            }
        }
        else
        {
            if (_levelBundleTimer != null)
            {
                _levelBundleTimer.text = ControllerBundles.GetLevelBundleExpiryTime(_bundle);
            }
        }
    }


    //Triggered by Pressing Button
    public void BtnOnLevelBundlePurchase()
    {
        //Early out if Ftue is Active
        if (ControllerFtue._pFtueActive)
            return;

        // Set only after a successful purchase; from then on, every press returns here.
        if (_hasBeenPurchased)
            return;

        if (_bundle == null)
        {
            return;
        }

        if (_bundle._pRewards == null)
        {
            return;
        }

        // A bundle with no rewards cannot be bought from this slot.
        if (_bundle._pRewards.Length == 0)
        {
            return;
        }

        if (ControllerUpgrades.instance == null)
        {
            return;
        }
        else if (MergeManager._pInstance == null)
        {
            return;
        }

        if (ControllerIAP._pInstance == null)
        {
            return;
        }

        if (_levelBundleButtonAnim != null)
        {
            // The press animation plays before the store check, so it also plays when the check
            // refuses.
            _levelBundleButtonAnim.Rewind();
            _levelBundleButtonAnim.Play();
        }

        // If Purchasing isn't available or store is not on track, show appropriate pop up and do not make purchase
        if (!ControllerIAP._pInstance.CheckCanMakePurchasesAndShowPopUp())
            return;

        Screen_PremiumShop._pInstance.ShowLoadingSpinner();
        // The spinner stays up until the store answers, and the callback hides it first for both
        // success and failure.
        ControllerIAP._pInstance.MakePurchase(_bundle._pProductId, delegate (bool success)
        {
            Screen_PremiumShop._pInstance.HideLoadingSpinner();

            if (success)
            {
                if (SoundFacade._pExists)
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

                Vector2 spawnPos;

                if (ScreenInRoom._pInstance != null)
                {
                    // A coin burst always starts at the button. The loop below then adds one burst
                    // per reward, and all of this happens only when ScreenInRoom exists.
                    spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _levelBundleButtonAnim.gameObject.transform.position);

                    ScreenInRoom._pInstance.CreateUIRewardFX(spawnPos, ScreenInRoom.eUIRewardType.COINS, 1f);

                    for (int i = 0; i < _bundle._pRewards.Length; i++)
                    {
                        switch (_bundle._pRewards[i]._pBundleItem)
                        {
                            case ControllerBundles.eBundleItem.NO_ADS:
                                break;
                            case ControllerBundles.eBundleItem.GEMS:
                                // Gems always spawn 20 icons from row 0, whatever the gem amount.
                                spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _levelBundleUIElements[0]._pElementObj.transform.position);

                                for (int p = 0; p < 20; p++)
                                {
                                    ScreenInRoom._pInstance.CreateUIReward(spawnPos, ScreenInRoom.eUIRewardType.GEMS, ScreenInRoom.eUIRewardMovement.EXPLODE);
                                }

                                break;
                            case ControllerBundles.eBundleItem.REGULAR_GIFT:
                                spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _levelBundleUIElements[1]._pElementObj.transform.position);
                                // Gift rewards spawn one icon per unit of the reward value, so 3
                                // regular gifts give 3 icons from row 1. Premium gifts do the same
                                // from row 2.
                                for (int p = 0; p < _bundle._pRewards[i]._pValue; p++)
                                {
                                    ScreenInRoom._pInstance.CreateUIReward(spawnPos, ScreenInRoom.eUIRewardType.REGULARGIFT, ScreenInRoom.eUIRewardMovement.EXPLODE);
                                }

                                break;
                            case ControllerBundles.eBundleItem.PREMIUM_GIFT:
                                spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _levelBundleUIElements[2]._pElementObj.transform.position);

                                for (int p = 0; p < _bundle._pRewards[i]._pValue; p++)
                                {
                                    ScreenInRoom._pInstance.CreateUIReward(spawnPos, ScreenInRoom.eUIRewardType.GOLDGIFT, ScreenInRoom.eUIRewardMovement.EXPLODE);
                               }
                                break;
                            case ControllerBundles.eBundleItem.EARNINGS:

                                // Earnings spawn 20 coin icons from row 5, so the array needs at
                                // least six entries when a bundle has earnings.
                                spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _levelBundleUIElements[5]._pElementObj.transform.position);

                                for (int p = 0; p < 20; p++)
                                {
                                    ScreenInRoom._pInstance.CreateUIReward(spawnPos, ScreenInRoom.eUIRewardType.COINS, ScreenInRoom.eUIRewardMovement.EXPLODE);
                                }

                                break;
                            default: break;
                        }
                    }
                }

                //Analytics - Send Purchase
                AnalyticsManager.OnPremiumShopPurchaseAdded(_bundle._pProductId);

                // Invoke finds RemoveBundle by name after 2.2 seconds, which gives the purchased
                // animation time to play; renaming the method breaks this without a compile error.
                Invoke("RemoveBundle", 2.2f);

                if (_purchasedAnim != null)
                {
                    _purchasedAnim.Play();
                }
                _hasBeenPurchased = true;
            }
            else
            {
                if (SoundFacade._pExists == true)
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");
            }
        });
    }

    private void RemoveBundle()
    {
        // Removes the offer using the product id of the bundle stored by Setup.
        ControllerBundles._pInstance.RemoveBundle(_bundle._pProductId);
    }

}
