using UnityEngine;
using TMPro;

/*
================================================================================================
DustShopSlot
================================================================================================
*/
/// <summary>
/// A dust pack in the premium shop, bought with gems. Each slot's pack (dust and gem price) is set
/// on the slot in the scene, as the dust section is shown only when the game uses dust.
/// </summary>
public class DustShopSlot : MonoBehaviour
{
    // Constants.............

    private const string DEBUG_LOG_PREFIX = "[DustShopSlot] ";

    /// <summary>
    /// Dust icons that fly to the counter on a purchase.
    /// </summary>
    private const int NUM_DUSTS_TO_SHOW = 20;

    // Inspector vars.............

    [SerializeField]
    private int _dustAmount = 1000;
    [SerializeField]
    private int _gemCost = 20;
    [SerializeField]
    private TMP_Text _dustAmountText;
    [SerializeField]
    private TMP_Text _gemCostText;
    [SerializeField]
    private Animation _buttonAnim;

    // Setup methods
    // -------------
    public void Setup()
    {
        if (_dustAmountText != null)
            _dustAmountText.text = _dustAmount.ToString();

        if (_gemCostText != null)
            _gemCostText.text = _gemCost.ToString();
    }

    // Callbacks
    // -------------
    public void BtnOnDustBundlePurchase()
    {
        // A slot without a pack sells nothing.
        if (_dustAmount <= 0 || _gemCost <= 0)
        {
            return;
        }

        // Check we can afford it
        if (ControllerCurrency._pGems < (ulong)_gemCost)
        {
            AnalyticsManager.OnGemsLacking(_gemCost, eEventReasonCurrencyHardSpend.SHOP_INSTANT_GOLD);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");
            }
            return;
        }

        if (_buttonAnim != null)
        {
            _buttonAnim.Play();
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
        }

        Debug.Log(DEBUG_LOG_PREFIX + "Bought " + _dustAmount + " dust for " + _gemCost + " gems");

        // Take gems
        ControllerCurrency.GemsRemove((ulong)_gemCost, eEventReasonCurrencyHardSpend.SHOP_INSTANT_GOLD);

        // Add the dust
        ControllerCurrency.DustsAdd((ulong)_dustAmount, eEventReasonCurrencySoftGain.PURCHASE, eEventCurrencyType.GEMS);

        if (ScreenInRoom._pInstance != null && Screen_PremiumShop._pInstance != null && _buttonAnim != null)
        {
            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Screen_PremiumShop._pInstance._pUiCamera, _buttonAnim.gameObject.transform.position);
            ScreenInRoom._pInstance.CreateUIRewardFX(screenPosition, ScreenInRoom.eUIRewardType.DUSTS, 0.5f);

            for (int i = 0; i < NUM_DUSTS_TO_SHOW; i++)
            {
                ScreenInRoom._pInstance.CreateUIReward(screenPosition, ScreenInRoom.eUIRewardType.DUSTS, ScreenInRoom.eUIRewardMovement.EXPLODE);
            }
        }
    }
}
