using DataBlueprints;
using System;
using UnityEngine;

/// <summary>
/// King's gift (the crown's power): while it runs, ControllerEarningsPerSecond adds its king's
/// gift multiplier to gold per second, between the start and finish events raised here.
/// </summary>
public class SpellKingsGift : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellKingsGift - ";

    private const string SAVE_KEY = "0A6E4C93";

    public static Action _OnSpellKingsGiftStart;
    public static Action _OnSpellKingsGiftFinish;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        if (_OnSpellKingsGiftStart != null) { _OnSpellKingsGiftStart(); }
    }

    protected override void OnTimedSpellFinished()
    {
        base.OnTimedSpellFinished();

        if (_OnSpellKingsGiftFinish != null) { _OnSpellKingsGiftFinish(); }
    }
}
