using UnityEngine;

/// <summary>
/// Put on a spell effect (a fire ball): after the delay set up, it damages every fruit within the
/// radius of where the effect is, then the effect goes after a short while.
/// </summary>
public class DamageAfterDelay : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "DamageAfterDelay - ";

    /// <summary>
    /// The effect stays this long after the hit, so its impact can play out.
    /// </summary>
    private const float TIME_TO_LIVE_AFTER_DAMAGE = 2f;

    private float   _amountDamage;
    private int     _damageType;
    private float   _timerDelay;
    private float   _radiusDamage;
    private Vector3 _posSource;
    private bool    _isPending;

    /// <summary>
    /// posSource is where the attack comes from (the spell's cast point): hits push away from it.
    /// </summary>
    public void SetUp(float amountDamage, int damageType, float delay, float radiusDamage, Vector3 posSource)
    {
        _amountDamage   = amountDamage;
        _damageType     = damageType;
        _timerDelay     = delay;
        _radiusDamage   = radiusDamage;
        _posSource      = posSource;
        _isPending      = true;
    }

    /// <summary>
    /// Damages every living fruit within radius of centre on the ground plane (heights are left
    /// out, so an effect still falling hits what is under it). Returns how many were hit.
    /// </summary>
    public static int DamageEnemiesInRange(Vector3 centre, float radius, float amountDamage, int damageType, Vector3 posSource)
    {
        int numHit = 0;
        float radiusSqr = radius * radius;

        ActorVisualEnemy[] enemies = Object.FindObjectsOfType<ActorVisualEnemy>();
        for (int i = 0; i < enemies.Length; ++i)
        {
            ActorLogicEnemy logic = enemies[i].GetComponent<ActorLogicEnemy>();
            if (logic != null && logic._pHealthNormalised <= 0f) { continue; }

            Vector3 pos = enemies[i].transform.position;
            Vector3 offset = pos - centre;
            offset.y = 0f;
            if (offset.sqrMagnitude > radiusSqr) { continue; }

            Vector3 normal = pos - posSource;
            normal.y = 0f;
            normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.up;

            enemies[i].TakeDamage(amountDamage, pos, normal, damageType, -1);
            numHit++;
        }

        return numHit;
    }

    private void Update()
    {
        if (!_isPending) { return; }

        _timerDelay -= Time.deltaTime;
        if (_timerDelay > 0f) { return; }

        _isPending = false;

        DamageEnemiesInRange(transform.position, _radiusDamage, _amountDamage, _damageType, _posSource);

        Destroy(gameObject, TIME_TO_LIVE_AFTER_DAMAGE);
    }
}
