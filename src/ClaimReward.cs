using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameDefines;

/// <summary>
/// The claim panel of the daily reward wheel. Show opens it on the prize just won, with the
/// amount DailyRewardManager gives for it; the claim button closes it and raises _OnClaimed, on
/// which the wheel screen pays the prize.
/// </summary>
public class ClaimReward : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[ClaimReward] ";

    /// <summary>
    /// One prize picture per reward type, in DailyRewardManager.eRewardType order; only the
    /// shown prize's picture is active.
    /// </summary>
    [SerializeField]
    private GameObject[] _rewardObjs = null;
    [SerializeField]
    private TMP_Text _rewardAmountText = null;
    [SerializeField]
    private Button _claimButton = null;

    private bool _isShowing;

    public event Action _OnClaimed;

    private void Awake()
    {
        if (_claimButton != null)
        {
            _claimButton.onClick.AddListener(OnBtnClaim);
        }
    }

    public void Show(DailyRewardManager.eRewardType reward)
    {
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
            _rewardAmountText.text = GetAmountText(reward);
        }

        if (_claimButton != null)
        {
            _claimButton.interactable = true;
        }

        Debug.Log(DEBUG_LOG_PREFIX + "Show " + reward);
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

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
        }

        if (_OnClaimed != null)
        {
            _OnClaimed();
        }
    }

    private static string GetAmountText(DailyRewardManager.eRewardType reward)
    {
        DailyRewardManager drm = DailyRewardManager._pInstance;
        if (drm == null)
        {
            return string.Empty;
        }

        Color currencyColour = GameData._pInstance != null ? GameData._pInstance._pCurrencyColour : Color.red;

        switch (reward)
        {
            case DailyRewardManager.eRewardType.COINS_SMALL:
                return GlobalDefines.DoubleToFormattedString(drm._pCoinsSmallSpinnerAmount, currencyColour);
            case DailyRewardManager.eRewardType.COINS_LARGE:
                return GlobalDefines.DoubleToFormattedString(drm._pCoinsLargeSpinnerAmount, currencyColour);
            case DailyRewardManager.eRewardType.GEMS:
                return drm._pGemsSpinnerAmount.ToString();
            case DailyRewardManager.eRewardType.CRATES_REGULAR:
                return "x" + drm._pCratesRegularSpinnerAmount.ToString();
            case DailyRewardManager.eRewardType.CRATES_PREMIUM:
                return "x" + drm._pCratesPremiumSpinnerAmount.ToString();
            case DailyRewardManager.eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
                return GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0, 0, (int)drm._pSpeedBoostSpinnerAmount));
            default:
                return string.Empty;
        }
    }
}
