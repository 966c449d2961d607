using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix;

/// <summary>
/// A row of the shop's upgrades tab, for the upgrade at _pIndex in ControllerUpgrades._pSortedUpgradeList
/// (ShopUpgradeList sets it, then calls Initialise). An available upgrade is bought here for its price in coins:
/// the level becomes owned (a double gold pack starts its hours) and Screen_UpgradeCollect shows it. Owned and
/// locked rows can't be bought; a locked row shows the unlock text.
/// </summary>
public class UpgradeSlot : MonoBehaviour
{
    private const string OWNED_TEXT_NODE = "UPGRADE_OWNED";

    [SerializeField] private TextMeshProUGUI _levelText;
    [SerializeField] private TextMeshProUGUI _descriptionText;
    [SerializeField] private TextMeshProUGUI _statusText;
    [SerializeField] private TextMeshProUGUI _priceText;
    [SerializeField] private Button _buyButton;
    [SerializeField] private Animation _buyBtnAnim;

    private int _index;
    private bool _initialised;
    private Upgrade _shownUpgrade;
    private Upgrade.eUpgradeStatus _shownStatus;

    public int _pIndex
    {
        get { return _index; }
        set { _index = value; }
    }

    void Awake()
    {
        if (_buyButton != null)
        {
            _buyButton.onClick.AddListener(BtnOnPurchase);
        }
    }

    void Update()
    {
        // A purchase sorts the list again, so a shown row keeps up with the upgrade now at its index.
        if (_initialised)
        {
            Refresh(false);
        }
    }

    public void Initialise()
    {
        _initialised = true;
        Refresh(true);
    }

    public void UnInitialise()
    {
        _initialised = false;
    }

    // The row's buy button.
    public void BtnOnPurchase()
    {
        Upgrade upgrade = GetUpgrade();
        if (!_initialised || upgrade == null)
        {
            return;
        }
        if (upgrade._pUpgradeStatus != Upgrade.eUpgradeStatus.AVAILABLE)
        {
            PlaySound("GuiDecline");
            return;
        }

        double cost = upgrade._pUpgradeCost;
        if (ControllerCurrency._pCoins < cost)
        {
            AnalyticsManager.OnCoinsLacking(cost, eEventReasonCurrencySoftSpend.UPGRADES);
            PlaySound("GuiPurchaseFail");
            return;
        }

        ControllerCurrency.CoinsRemove(cost, eEventReasonCurrencySoftSpend.UPGRADES);
        ControllerUpgrades.instance.SetUpgradeOwned(upgrade, upgrade._pUpgradeLevel);
        if (upgrade._pUpgradeType == Upgrade.eUpgradeType.DOUBLE_GOLD)
        {
            ControllerUpgrades.instance.ActivateTimer(upgrade._pUpgradeLevelAmount);
        }

        PlaySound("GuiPurchaseSuccess");
        if (_buyBtnAnim != null)
        {
            _buyBtnAnim.Play();
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);

        // The popup shows the bought upgrade at its place in the list sorted again.
        Screen_UpgradeCollect collect = Screen_UpgradeCollect._pInstance;
        if (collect != null)
        {
            collect.Initialise(ControllerUpgrades._pSortedUpgradeList.IndexOf(upgrade));
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(collect);
        }
        Refresh(true);
    }

    private Upgrade GetUpgrade()
    {
        if (ControllerUpgrades.instance == null || _index < 0 || _index >= ControllerUpgrades._pSortedUpgradeList.Count)
        {
            return null;
        }
        return ControllerUpgrades._pSortedUpgradeList[_index];
    }

    private void Refresh(bool force)
    {
        Upgrade upgrade = GetUpgrade();
        if (upgrade == null || GameData._pInstance == null)
        {
            return;
        }
        Upgrade.eUpgradeStatus status = upgrade._pUpgradeStatus;
        if (!force && upgrade == _shownUpgrade && status == _shownStatus)
        {
            return;
        }
        _shownUpgrade = upgrade;
        _shownStatus = status;

        if (_levelText != null)
        {
            string lvl = LocalisationFacade.Instance.GetString("UPGRADE_LEVEL");
            _levelText.text = lvl + " " + (upgrade._pUpgradeLevel + 1);
        }
        if (_descriptionText != null && LocalisationController._pInstance != null)
        {
            _descriptionText.text = LocalisationController._pInstance.GetUpgradeDescription(upgrade);
        }
        if (_statusText != null)
        {
            switch (status)
            {
                case Upgrade.eUpgradeStatus.OWNED:
                    _statusText.text = LocalisationFacade.Instance.GetString(OWNED_TEXT_NODE);
                    break;
                case Upgrade.eUpgradeStatus.LOCKED:
                    _statusText.text = ControllerUpgrades.instance.GetUpgradeUnlockLocalisedText();
                    break;
                default:
                    _statusText.text = string.Empty;
                    break;
            }
        }
        if (_priceText != null)
        {
            _priceText.text = (status == Upgrade.eUpgradeStatus.OWNED) ? string.Empty : GameDefines.GlobalDefines.DoubleToFormattedString(upgrade._pUpgradeCost, GameData._pInstance._pCurrencyColour);
        }
        if (_buyButton != null)
        {
            _buyButton.interactable = (status == Upgrade.eUpgradeStatus.AVAILABLE);
        }
    }

    private void PlaySound(string soundGroup)
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX(soundGroup);
        }
    }
}
