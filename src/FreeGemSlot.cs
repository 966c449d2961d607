using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

/*
================================================================================================
FreeGemSlot
================================================================================================
*/
/// <summary>
/// The free gem bundle in the premium shop. Claiming adds ControllerGemBundle's gems and starts
/// its lock timer; while locked the slot shows the time left instead of the claim button.
/// </summary>
public class FreeGemSlot : MonoBehaviour
{
    // Constants.............

    private const string DEBUG_LOG_PREFIX = "[FreeGemSlot] ";

    /// <summary>
    /// Gem icons that fly to the counter on a claim.
    /// </summary>
    private const int NUM_GEMS_TO_SHOW = 5;

    // Inspector vars.............

    [SerializeField]
    private TMP_Text _gemAmountText;
    [SerializeField]
    private Button _claimButton;
    [SerializeField]
    private GameObject _claimObj;
    [SerializeField]
    private GameObject _timerObj;
    [SerializeField]
    private TMP_Text _timerText;
    [SerializeField]
    private Animation _buttonAnim;

    // Events
    public static Action _OnFreeBundlePurchase;

    // Setup methods
    // -------------
    public void Setup()
    {
        ControllerGemBundle gemBundle = ControllerGemBundle._pInstance;
        if (gemBundle == null)
            return;

        if (_gemAmountText != null)
            _gemAmountText.text = gemBundle._pGems.ToString();

        Refresh();
    }

    private void Update()
    {
        // The countdown moves while the shop is open, and the claim comes back when it ends.
        Refresh();
    }

    private void Refresh()
    {
        ControllerGemBundle gemBundle = ControllerGemBundle._pInstance;
        bool canClaim = gemBundle != null && !gemBundle._pHasClaimedGems;

        if (_claimObj != null && _claimObj.activeSelf != canClaim)
            _claimObj.SetActive(canClaim);

        if (_claimButton != null && _claimButton.interactable != canClaim)
            _claimButton.interactable = canClaim;

        bool showTimer = gemBundle != null && !canClaim;

        if (_timerObj != null && _timerObj.activeSelf != showTimer)
            _timerObj.SetActive(showTimer);

        if (showTimer && _timerText != null)
        {
            string timeLeft = ControllerGemBundle._pTimeTillExpire;
            if (_timerText.text != timeLeft)
                _timerText.text = timeLeft;
        }
    }

    // Callbacks
    // -------------
    public void BtnOnFreeBundlePurchase()
    {
        ControllerGemBundle gemBundle = ControllerGemBundle._pInstance;

        // Only while unlocked: a locked bundle gives nothing until its hours have passed. Without
        // game data there are no gems to give.
        if (gemBundle == null || gemBundle._pHasClaimedGems || gemBundle._pGems <= 0)
        {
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

        Debug.Log(DEBUG_LOG_PREFIX + "Claimed " + gemBundle._pGems + " gems");

        // Locks the bundle first, so a second press in the same frame gives nothing.
        gemBundle.ActivateTimer();
        ControllerCurrency.GemsAdd((ulong)gemBundle._pGems, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
        }

        if (ScreenInRoom._pInstance != null && Screen_PremiumShop._pInstance != null && _buttonAnim != null)
        {
            Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Screen_PremiumShop._pInstance._pUiCamera, _buttonAnim.gameObject.transform.position);
            ScreenInRoom._pInstance.CreateUIRewardFX(screenPosition, ScreenInRoom.eUIRewardType.GEMS, 0.5f);

            for (int i = 0; i < NUM_GEMS_TO_SHOW; i++)
            {
                ScreenInRoom._pInstance.CreateUIReward(screenPosition, ScreenInRoom.eUIRewardType.GEMS, ScreenInRoom.eUIRewardMovement.EXPLODE);
            }
        }

        Refresh();

        if (_OnFreeBundlePurchase != null)
        {
            _OnFreeBundlePurchase();
        }
    }
}
