/*
 * Freeze spell: a cast at a Vector3 position spawns the blueprint's cast effect there and asks
 * ActorDataEnemy for the enemies within the blueprint radius.
 */
using DataBlueprints;
using UnityEngine;

public class SpellFreeze : SpellTimed
{
    private const string DEBUG_LOG_PREFIX           = "SpellFreeze - ";
    private const string NAME_BPPARAM_RADIUS_EFFECT = "RadiusEffect";
    private const string SAVE_KEY = "19D70462";

    protected float     _radiusEffect;

    protected override string  _pSaveKey { get { return SAVE_KEY; } }

    public override void Update()
    {
        base.Update();
    }

    public override void Cast(object[] data)
    {
        // Returns before base.Cast runs while the spell is still cooling down.
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        if (data == null) { return; }
        if (data.Length == 0) { return; }
        // Without a Vector3 first element there is no position, so no effect is spawned and no
        // enemies are looked up.
        if (!typeof(UnityEngine.Vector3).IsAssignableFrom(data[0].GetType())) { return; }

        Vector3 pos = (Vector3)data[0];

        if(!string.IsNullOrEmpty(_castEffectPrefabName))
        {
            GameObject prefab = Object.Instantiate(Resources.Load<GameObject>(_castEffectPrefabName));

            if (prefab != null)
            {
                prefab.transform.position = pos;
            }
        }

        // The radius comes from the RadiusEffect blueprint parameter; the return value is not used
        // here.
        ActorDataEnemy.GetAllEnemiesWithinRange(pos, _radiusEffect, true, false);
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_RADIUS_EFFECT, out _radiusEffect))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_RADIUS_EFFECT + " missing from bp " + _bp._pName);
        }
    }
}
