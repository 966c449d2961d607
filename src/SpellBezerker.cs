/*
 * Berserker timed spell: a cast sets the global monster speed and damage multipliers from its
 * blueprint. When the timed period finishes, both multipliers go back to 1 and the finish event is
 * raised. Cooldown, active time and cost come from GameData instead of the blueprint.
 */
using DataBlueprints;
using System;
using UnityEngine;

public class SpellBezerker : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellBezerker - ";
    private const string NAME_BPPARAM_MULTI_SPEED       = "MultipliersSpeed";
    private const string NAME_BPPARAM_MULTI_DAMAGE      = "MultipliersDamage";

    private const string SAVE_KEY = "23CC053B";

    private float           _multiplierSpeed;
    private float           _multiplierDamage;

    protected override string  _pSaveKey { get { return SAVE_KEY; } }

    public static Action _OnBezerkSpellFinish;
    public static Action _OnBezerkSpellStart;

    public override void Update()
    {
        base.Update();
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        // A missing parameter only logs a warning, and loading continues with the remaining
        // values.
        if (!_bp.TryGetFloat(NAME_BPPARAM_MULTI_SPEED, out _multiplierSpeed))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_SPEED + " missing from bp " + _bp._pName);
        }

        if(!_bp.TryGetFloat(NAME_BPPARAM_MULTI_DAMAGE, out _multiplierDamage))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_DAMAGE + " missing from bp " + _bp._pName);
        }

        //  Getting values from the default data set rather than placing in the bloody blueprints a thousand times
        if (GameData._pInstance != null)
        {
            // These replace whatever the base initialisation set; without GameData, the values
            // from the base call stay.
            _timeCoolDown = GameData._pInstance._pSpeedx2Cooldown;
            _timeActive = GameData._pInstance._pSpeedx2TimeActive;
            _cost = GameData._pInstance._pSpeedx2Cost;
        }
    }

    public override void Cast(object[] data)
    {
        base.Cast(data);

        // The multipliers are global, so they apply to every monster until OnTimedSpellFinished
        // sets them back to 1.
        GameDefines.GlobalDefines._multiplierSpeedMonsters = _multiplierSpeed;
        GameDefines.GlobalDefines._multiplierDamageMonsters = _multiplierDamage;

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSpellRushCast");
        }

        if(_OnBezerkSpellStart != null) { _OnBezerkSpellStart(); }
    }

    protected override void OnTimedSpellFinished()
    {
        base.OnTimedSpellFinished();

        GameDefines.GlobalDefines._multiplierSpeedMonsters      = 1f;
        GameDefines.GlobalDefines._multiplierDamageMonsters     = 1f;

        if (_OnBezerkSpellFinish != null) { _OnBezerkSpellFinish(); }
    }
}
