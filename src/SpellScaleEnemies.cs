using DataBlueprints;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scale enemies: while it runs, the fruit on the board grow by the blueprint's multiplier (and
/// ControllerEarningsPerSecond adds its scale bonus to gold per second). Each fruit gets its own
/// size back when the spell runs out or leaves the scene.
/// </summary>
public class SpellScaleEnemies : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellScaleEnemies - ";
    private const string NAME_BPPARAM_MULTI_SCALE = "MultiplierScale";

    private const string SAVE_KEY = "3A0C5E14";

    private static SpellScaleEnemies _instance;

    private float _multiplierScale = 1.5f;

    /// <summary>
    /// The size each grown fruit had before the spell.
    /// </summary>
    private readonly Dictionary<ActorVisualEnemy, Vector3> _scalesBefore = new Dictionary<ActorVisualEnemy, Vector3>();

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public SpellScaleEnemies()
    {
        // The spell ControllerSpells made last is the one in play.
        _instance = this;
    }

    public override void Update()
    {
        base.Update();

        if (!_pIsActive) { return; }

        // Fruit spawned while the spell runs grow too, once their spawn move (which sets their
        // scale as it grows them in) has finished.
        ActorVisualEnemy[] enemies = Object.FindObjectsOfType<ActorVisualEnemy>();
        for (int i = 0; i < enemies.Length; ++i)
        {
            if (_scalesBefore.ContainsKey(enemies[i])) { continue; }
            if (enemies[i]._pMovementSystemEnemy != null && enemies[i]._pMovementSystemEnemy._pIsSpawning) { continue; }

            Transform trans = enemies[i].transform;
            _scalesBefore.Add(enemies[i], trans.localScale);
            trans.localScale = trans.localScale * _multiplierScale;
        }
    }

    protected override void OnTimedSpellFinished()
    {
        RestoreScales();

        base.OnTimedSpellFinished();
    }

    public override void RemoveFromScene()
    {
        base.RemoveFromScene();

        RestoreScales();
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_MULTI_SCALE, out _multiplierScale))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_SCALE + " missing from bp " + _bp._pName);
            _multiplierScale = 1.5f;
        }
    }

    private void RestoreScales()
    {
        foreach (KeyValuePair<ActorVisualEnemy, Vector3> pair in _scalesBefore)
        {
            // Fruit destroyed meanwhile are skipped.
            if (pair.Key != null)
            {
                pair.Key.transform.localScale = pair.Value;
            }
        }

        _scalesBefore.Clear();
    }
}
