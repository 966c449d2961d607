using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameDefines;

/// <summary>
/// The claim panel of the golden-fruit speed boost. Show opens it on the prize a pip threshold
/// gave: SMALL is the gold amount, MEDIUM and LARGE the crates SpeedBoostController has already
/// put on the board. Claiming pays the gold of a SMALL prize, marks the prize claimed until the
/// boost runs out, closes the panel and raises _OnClaimed.
/// </summary>
public class ClaimRewardSpeedBuff : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[ClaimRewardSpeedBuff] ";

    /// <summary>
    /// One prize picture per reward type, in Screen_SpeedMultiplierBuff.eRewardType order; only
    /// the shown prize's picture is active.
    /// </summary>
    [SerializeField]
    private GameObject[] _rewardObjs = null;
    [SerializeField]
    private TMP_Text _rewardAmountText = null;
    [SerializeField]
    private Button _claimButton = null;

    private bool _isShowing;
    private Screen_SpeedMultiplierBuff.eRewardType _reward;
    private double _amount;

    public event Action _OnClaimed;

    private void Awake()
    {
        if (_claimButton != null)
        {
            _claimButton.onClick.AddListener(OnBtnClaim);
        }
    }

    public void Show(Screen_SpeedMultiplierBuff.eRewardType reward, double amount)
    {
        _reward = reward;
        _amount = amount;
        _isShowing = true;
        gameObject.SetActive(true);

        if (_rewardObjs != null)
        {
            for (int i = 0; i < _rewardObjs.Length; i++)
            {
                if (_rewardObjs[i] != null)
                {
                    _rewardObjs[i].SetActive(i == (int)reward);
                }
            }
        }

        if (_rewardAmountText != null)
        {
            if (reward == Screen_SpeedMultiplierBuff.eRewardType.SMALL)
            {
                Color currencyColour = GameData._pInstance != null ? GameData._pInstance._pCurrencyColour : Color.red;
                _rewardAmountText.text = GlobalDefines.DoubleToFormattedString(amount, currencyColour);
            }
            else
            {
                _rewardAmountText.text = "x" + amount.ToString("0");
            }
        }

        if (_claimButton != null)
        {
            _claimButton.interactable = true;
        }

        Debug.Log(DEBUG_LOG_PREFIX + "Show " + reward + " " + amount);
    }

    /// <summary>
    /// Claims only while the panel is up, so a prize is paid once.
    /// </summary>
    public void OnBtnClaim()
    {
        if (!_isShowing)
        {
            return;
        }

        _isShowing = false;
        gameObject.SetActive(false);

        // Gold is paid in the way the pip was paid for (ad, gems or free).
        if (_reward == Screen_SpeedMultiplierBuff.eRewardType.SMALL && _amount > 0)
        {
            eEventCurrencyType paymentMethod = Screen_SpeedMultiplierBuff._pInstance != null ? Screen_SpeedMultiplierBuff._pInstance._pCurrentPaymentMethod : eEventCurrencyType.FREE;
            ControllerCurrency.CoinsAdd(_amount, eEventReasonCurrencySoftGain.GAMEPLAY, paymentMethod);
        }

        SpeedBoostController.SetPrizeClaimed(_reward);

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
        }

        if (_OnClaimed != null)
        {
            _OnClaimed();
        }
    }
}
