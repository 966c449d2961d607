using DataBlueprints;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for spells whose effect runs for a time once cast. The effect runs out before the cooldown
/// starts counting down (SpellBase.Update); time active, cooldown and cost come from the blueprint.
/// </summary>
public abstract class SpellTimed : SpellBase
{
    private const string DEBUG_LOG_PREFIX = "SpellTimed - ";
    private const string NAME_BPPARAM_TIME_ACTIVE   = "TimeActive";
    private const string NAME_BPPARAM_TIMECOOLDOWN  = "TimeCoolDown";
    private const string NAME_BPPARAM_COST          = "PurchaseCost";

    /// <summary>
    /// Spells that keep no key of their own (SpellCatsSpeed) save their unlock under this prefix
    /// plus their class name.
    /// </summary>
    private const string SAVE_KEY_PREFIX = "SP_UL_";

    /// <summary>
    /// The spells' blueprints (src/Resources/SpellBlueprints.json): one object per blueprint
    /// name, holding its params.
    /// </summary>
    private const string RESOURCE_BLUEPRINTS = "SpellBlueprints";

    private static bool _blueprintsLoaded;

    protected float     _timeActive;
    protected float     _timerActive;

    public Action       _OnTimedSpellFinished;

    public override bool    _pIsActive          { get { return _timerActive > 0f; } }
    protected override string _pSaveKey         { get { return SAVE_KEY_PREFIX + GetType().Name; } }

    /// <summary>
    /// A spell with no active time (an instant one, such as SpellFruitPop) has no duration to show.
    /// </summary>
    public override bool    _pHasDuration       { get { return _timeActive > 0f; } }

    public float            _pTimeActive        { get { return _timeActive; } }

    /// <summary>
    /// The part of the active period gone by, from 0 just after a cast to 1 when it runs out.
    /// </summary>
    public float            _pActivePeriodNormalised
    {
        get
        {
            if (_timeActive <= 0f) { return 1f; }
            return Mathf.Clamp01(1f - (_timerActive / _timeActive));
        }
    }

    protected SpellTimed()
    {
        // Runs before ControllerSpells names the blueprint, so the blueprint is found then.
        LoadBlueprints();
    }

    public override void Update()
    {
        base.Update();

        if (_timerActive > 0f)
        {
            _timerActive -= Time.deltaTime;

            if (_timerActive <= 0f)
            {
                _timerActive = 0f;
                OnTimedSpellFinished();
            }
        }
    }

    /// <summary>
    /// data { float seconds, true } adds that time to the effect (starting it if it is not
    /// running) without a cooldown, as ControllerSpells.AddBezerkerTime asks; any other data casts.
    /// </summary>
    public override void Cast(object[] data)
    {
        float extraTime;
        if (IsAddTimeRequest(data, out extraTime))
        {
            _timerActive = Mathf.Max(_timerActive, 0f) + extraTime;
            return;
        }

        if (!_pCanBeCast) { return; }

        base.Cast(data);

        _timerActive = _timeActive;
    }

    /// <summary>
    /// Restores a cooldown saved at the end of a session, never longer than the spell's full one.
    /// </summary>
    public override void ForceCoolDown(float time)
    {
        _timerCoolDown = Mathf.Clamp(time, 0f, _timeCoolDown);
    }

    protected virtual void OnTimedSpellFinished()
    {
        if (_OnTimedSpellFinished != null) { _OnTimedSpellFinished(); }
        if (ControllerSpells._OnSpellEnd != null) { ControllerSpells._OnSpellEnd(); }
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        // A param left out reads as zero: no active time (an instant spell), no cooldown.
        _bp.TryGetFloat(NAME_BPPARAM_TIME_ACTIVE, out _timeActive);
        _bp.TryGetFloat(NAME_BPPARAM_TIMECOOLDOWN, out _timeCoolDown);

        float cost;
        if (_bp.TryGetFloat(NAME_BPPARAM_COST, out cost))
        {
            _cost = Mathf.RoundToInt(cost);
        }
    }

    /// <summary>
    /// The cast position the slots pass as data[0] (the origin for a tap).
    /// </summary>
    protected static bool TryGetCastPosition(object[] data, out Vector3 position)
    {
        if (data != null && data.Length > 0 && data[0] is Vector3)
        {
            position = (Vector3)data[0];
            return true;
        }

        position = Vector3.zero;
        return false;
    }

    private static bool IsAddTimeRequest(object[] data, out float extraTime)
    {
        extraTime = 0f;

        if (data == null || data.Length < 2) { return false; }
        if (!(data[0] is float) || !(data[1] is bool) || !(bool)data[1]) { return false; }

        extraTime = Mathf.Max((float)data[0], 0f);
        return true;
    }

    /// <summary>
    /// Registers the shipped spell blueprints once; a blueprint already registered under the same
    /// name is kept.
    /// </summary>
    private static void LoadBlueprints()
    {
        if (_blueprintsLoaded) { return; }
        _blueprintsLoaded = true;

        TextAsset asset = Resources.Load<TextAsset>(RESOURCE_BLUEPRINTS);
        if (asset == null)
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "no blueprints resource " + RESOURCE_BLUEPRINTS);
            return;
        }

        JsonData root = JsonMapper.ToObject(asset.text);
        foreach (string name in root.Keys)
        {
            if (BlueprintManager.GetBlueprint(name) != null) { continue; }

            JsonData paramsData = root[name];
            Dictionary<string, string> properties = new Dictionary<string, string>();
            if (paramsData != null && paramsData.IsObject)
            {
                foreach (string param in paramsData.Keys)
                {
                    JsonData value = paramsData[param];
                    properties[param] = value.IsString ? (string)value : value.ToJson();
                }
            }

            BlueprintManager.AddBlueprint(new DataBlueprint(name, properties));
        }
    }
}
