/*
 * Holds the state every spell shares: a cost, a lock flag saved in PlayerPrefs, a cooldown timer
 * that Cast resets and Update counts down, and a blueprint. Setting the blueprint name triggers
 * InitialiseDataFromBp so subclasses can read their parameters. Subclasses supply the save key and
 * the active flag, and override Cast, Update and the hooks.
 */
using DataBlueprints;
using System;
using UnityEngine;

public abstract class SpellBase
{
    private const string DEBUG_LOG_PREFIX = "SpellBase - ";
    private const string NAME_BPPARAM_TIMECOOLDOWN  = "TimeCoolDown";
    private const string NAME_BPPARAM_CAST_EFFECT   = "CastEffectPrefab";
    private const string NAME_BPPARAM_COST          = "PurchaseCost";

    protected int       _cost;
    protected bool      _locked;

    protected float     _timeCoolDown;
    protected float     _timerCoolDown;

    protected string    _castEffectPrefabName;
    protected DataBlueprint     _bp;

    protected bool      _canBeAborted;

    public Action       _OnCast;
    public static Action _OnCastAny;

    public abstract bool    _pIsActive              { get; }    // a timed boost
    protected abstract string _pSaveKey             { get; }

    public virtual bool     _pCanBeCast
    {
        get
        {
            // A remaining cooldown of 0 or less allows casting.
            return _timerCoolDown <= 0f;
        }
    }

    public virtual float    _pCoolDownPeriodNormalised
    {
        get
        {
            if (_pCanBeCast) { return 0f; }
            // Fraction of the cooldown still left, so 3 s remaining of 10 s gives 0.3; it is 0
            // once the spell can be cast.
            return (MathProject.Clamp01(_timerCoolDown / _timeCoolDown));
        }
    }

    public virtual bool     _pHasDuration
    {
        get
        {
            return false;
        }
    }

    public string           _pBpName
    {
        set
        {
            _bp = BlueprintManager.GetBlueprint(value);

            if (_bp != null)
            {
                InitialiseDataFromBp();
            }
        }
    }

    public bool             _pIsLocked
    {
        get
        {
            // A spell with cost 0 is never locked, whatever its saved flag says.
            return _pCost > 0 && _locked;
        }

    }

    public int              _pCost
    {
        get
        {
            return _cost;
        }
    }

    public float            _pTimerCoolDown
    {
        get
        {
            return _timerCoolDown;
        }
    }

    public SpellBase()
    {
        // Reads the derived _pSaveKey during construction; subclasses return constants, so this
        // works before their own fields are set. No saved key means locked.
        _locked = !PlayerPrefs.HasKey(_pSaveKey);
    }

    public virtual void Update()
    {
        // The cooldown counts down only while the spell is not active, so it starts once an active
        // period ends.
        if (!_pIsActive && _timerCoolDown > 0)
        {
            _timerCoolDown -= Time.deltaTime;
        }
    }

    public void             Unlock()
    {
        PlayerPrefs.SetInt(_pSaveKey, 1);
        _locked = false;
    }

    public virtual void     Cast( object[] data )
    {
        if (!_pCanBeCast) { return; }

        if (_OnCast != null ) { _OnCast(); }
        if (_OnCastAny != null) { _OnCastAny(); }

        // The cooldown restarts at the full period after listeners are notified.
        _timerCoolDown = _timeCoolDown;

        ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.SUPERPOWERS_USED);
    }

    protected virtual void  InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        _bp.TryGetString(NAME_BPPARAM_CAST_EFFECT, out _castEffectPrefabName);
    }

    public virtual void RemoveFromScene()
    { }

    /// <summary>
    /// The base version ignores the time it is given.
    /// </summary>
    public virtual void ForceCoolDown(float time)
    {}

}
