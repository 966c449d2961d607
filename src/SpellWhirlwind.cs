using DataBlueprints;
using UnityEngine;

/// <summary>
/// Whirlwind: a whirlwind stands where the spell is cast (the origin for a tap) and, while it runs,
/// tears at the fruit within its radius: the blueprint's damage, spread over the time active, dealt
/// a few times a second.
/// </summary>
public class SpellWhirlwind : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellWhirlwind - ";
    private const string NAME_BPPARAM_RADIUS_EFFECT = "RadiusEffect";
    private const string NAME_BPPARAM_AMOUNT_DAMAGE = "AmountDamage";

    private const string SAVE_KEY = "27E9B360";

    private const float TIME_BETWEEN_HITS = 0.5f;

    private float   _radiusEffect;
    private float   _amountDamage;

    private Vector3 _posWhirlwind;
    private float   _timerHit;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public override void Update()
    {
        base.Update();

        if (!_pIsActive) { return; }

        _timerHit -= Time.deltaTime;
        if (_timerHit > 0f) { return; }

        _timerHit += TIME_BETWEEN_HITS;

        // For example 200 damage over 8 s at two hits a second deals 12.5 a hit.
        float damagePerHit = _timeActive > 0f ? _amountDamage * (TIME_BETWEEN_HITS / _timeActive) : _amountDamage;
        DamageAfterDelay.DamageEnemiesInRange(_posWhirlwind, _radiusEffect, damagePerHit, 0, _posWhirlwind);
    }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        TryGetCastPosition(data, out _posWhirlwind);

        // The first hit comes on the next frame.
        _timerHit = 0f;
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_RADIUS_EFFECT, out _radiusEffect))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_RADIUS_EFFECT + " missing from bp " + _bp._pName);
        }

        if (!_bp.TryGetFloat(NAME_BPPARAM_AMOUNT_DAMAGE, out _amountDamage))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_AMOUNT_DAMAGE + " missing from bp " + _bp._pName);
        }
    }
}
