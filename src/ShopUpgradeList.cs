using UnityEngine;

/// <summary>
/// The owner of the shop's upgrades list (ScreenShop._scrollingPooledListUpgrades), on the list: one UpgradeSlot
/// row for each upgrade of ControllerUpgrades._pSortedUpgradeList, as ScreenShop owns the creature list.
/// </summary>
public class ShopUpgradeList : MonoBehaviour, ScrollingPooledListBase.IOwner
{
    int ScrollingPooledListBase.IOwner._pElementCount
    {
        // One pooled element per upgrade level, or none before the upgrades controller exists.
        get { return (ControllerUpgrades.instance != null) ? ControllerUpgrades._pSortedUpgradeList.Count : 0; }
    }

    void ScrollingPooledListBase.IOwner.InitialiseElementUI(GameObject elementUI, int elementIdx)
    {
        if (elementUI != null)
        {
            UpgradeSlot upgradeSlot = elementUI.GetComponent<UpgradeSlot>();
            if (upgradeSlot != null)
            {
                upgradeSlot._pIndex = elementIdx;
                upgradeSlot.Initialise();
            }
        }
    }

    void ScrollingPooledListBase.IOwner.UninitialiseElementUI(GameObject elementUI, int elementIdx)
    {
        if (elementUI != null)
        {
            UpgradeSlot upgradeSlot = elementUI.GetComponent<UpgradeSlot>();
            if (upgradeSlot != null)
            {
                upgradeSlot.UnInitialise();
            }
        }
    }
}
