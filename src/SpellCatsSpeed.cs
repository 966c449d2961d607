/*
 * Cats-speed timed spell: a cast spawns a pooled recall effect at the given position and raises a
 * start event, and finishing raises a finish event. Its cooldown and active time come from
 * GameData.
 */
using DataBlueprints;
using UnityEngine;
using System;
using PrinoLix;

public class SpellCatsSpeed : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "[SpellCatsSpeed] ";

    public static Action _OnCatSpeedSpellFinish;
    public static Action _OnCatSpeedSpellStart;

    public override void Update()
    {
        base.Update();
    }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        //  Spawn recall FX and activate
        GameObject vfx = ObjectPoolProject.GetObjectFromPool(ePooledObjects.NOMMIE_RECALL_FX, null);
        // Requires data[0] to hold a boxed Vector3 position.
        vfx.transform.position = (Vector3)data[0];

        if (_OnCatSpeedSpellStart != null) { _OnCatSpeedSpellStart(); }
    }

    protected override void OnTimedSpellFinished()
    {
        base.OnTimedSpellFinished();

        if (_OnCatSpeedSpellFinish != null) { _OnCatSpeedSpellFinish(); }
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (GameData._pInstance != null)
        {
            // Without GameData, the timings stay as the base initialisation left them.
            _timeCoolDown = GameData._pInstance._pCatSpeedCooldown;
            _timeActive = GameData._pInstance._pCatSpeedTimeActive;
        }
    }
}
