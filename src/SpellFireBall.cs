/*
 * Fire-ball spell: a cast records a target position and queues ten effects. Update then spawns
 * them one at a time at short random intervals around that point, each carrying a delayed share of
 * the total damage. Radius and damage come from the blueprint, and the spell counts as active
 * while the player drags it.
 */
using DataBlueprints;
using UnityEngine;

public class SpellFireBall : SpellBase
{
    private const string DEBUG_LOG_PREFIX = "SpellFireBall - ";
    private const string NAME_BPPARAM_RADIUS_DAMAGE     = "RadiusDamage";
    private const string NAME_BPPARAM_AMOUNT_DAMAGE     = "AmountDamage";
    private const string SAVE_KEY = "23020502";

    private const int   NUM_BALLS_TO_MAKE = 10;
    private const float OFFSET_Y = 6.0f;

    private int     _numEffectsInQueue;
    private float   _timerEffect;

    private float   _radiusDamage;
    private float   _amountDamage;

    private Vector3 _posRoot;

    /// <summary>
    /// Active while a fire ball is being dragged, which pauses the base cooldown countdown for the
    /// length of the drag.
    /// </summary>
    public override bool _pIsActive { get { return ControllerSpells._pDraggedSpell == ControllerSpells.eSpells.FIRE_BALL; } }
    protected override string _pSaveKey { get { return SAVE_KEY; } }

    private const float TIME_BETWEEN_BALLS_MIN     = 0.1f;
    private const float TIME_BETWEEN_BALLS_MAX     = 0.25f;

    private const float RADIUS_SPREAD_EFFECT = 0.5f;
    private const float DELAY_DAMAGE        = 1f;

    public override void Update()
    {
        base.Update();

        if (_numEffectsInQueue > 0)
        {
            _timerEffect -= Time.deltaTime;
            // Cast zeroes the timer, so the first effect spawns on the next Update; the rest
            // follow 0.1 to 0.25 s apart.
            if (_timerEffect <= 0)
            {
                _numEffectsInQueue--;
                _timerEffect = Random.Range(TIME_BETWEEN_BALLS_MIN, TIME_BETWEEN_BALLS_MAX);

                if (!string.IsNullOrEmpty(_castEffectPrefabName))
                {
                    GameObject prefab = Object.Instantiate(Resources.Load<GameObject>(_castEffectPrefabName));
                    Vector3 pos = _posRoot;
                    // Offsets stay within half the damage radius on x and z, so a radius of 4
                    // gives ±2, and each effect starts 6 units above the root.
                    pos.x += Random.Range(-_radiusDamage * RADIUS_SPREAD_EFFECT, _radiusDamage * RADIUS_SPREAD_EFFECT);
                    pos.z += Random.Range(-_radiusDamage * RADIUS_SPREAD_EFFECT, _radiusDamage * RADIUS_SPREAD_EFFECT);
                    pos.y += OFFSET_Y;

                    if (prefab != null)
                    {
                        prefab.transform.position = pos;

                        DamageAfterDelay dmgAfterDelay = prefab.GetComponent<DamageAfterDelay>();
                        if(dmgAfterDelay != null)
                        {
                            // Each ball carries a tenth of the total damage, so 200 gives 20 per
                            // ball, with a 1 s delay and the cast root passed along.
                            dmgAfterDelay.SetUp(_amountDamage / NUM_BALLS_TO_MAKE, 5, DELAY_DAMAGE, _radiusDamage * RADIUS_SPREAD_EFFECT, _posRoot);
                        }
                    }
                }
            }
        }
    }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        if (data == null) { return; }
        if (data.Length == 0) { return; }
        // Only a Vector3 first element is accepted; anything else queues no effects.
        if (!typeof(UnityEngine.Vector3).IsAssignableFrom(data[0].GetType())) { return; }
        _posRoot = (Vector3)data[0];

        _numEffectsInQueue = NUM_BALLS_TO_MAKE;
        _timerEffect = 0f;
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_RADIUS_DAMAGE, out _radiusDamage))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_RADIUS_DAMAGE + " missing from bp " + _bp._pName);
        }

        if (!_bp.TryGetFloat(NAME_BPPARAM_AMOUNT_DAMAGE, out _amountDamage))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_AMOUNT_DAMAGE + " missing from bp " + _bp._pName);
        }
    }
}
