using DataBlueprints;
using UnityEngine;

/// <summary>
/// Fruit pop: an instant spell (no active time) that pops the fruit for a gold reward, paid by
/// ControllerEarningsPerSecond.GiveFruitPopReward.
/// </summary>
public class SpellFruitPop : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellFruitPop - ";

    private const string SAVE_KEY = "0F4D2A8B";

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        if (ControllerEarningsPerSecond._pInstance != null)
        {
            ControllerEarningsPerSecond._pInstance.GiveFruitPopReward(eEventReasonCurrencySoftGain.GAMEPLAY);
        }
        else
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "no earnings controller, so no reward");
        }
    }
}
