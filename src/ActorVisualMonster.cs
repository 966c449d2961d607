/*
 * Drives the monster's spell visuals. Awake looks up the BEZERKER_MODE and DOUBLE_COINS spells,
 * attaches handlers to their events and to the upgrade controller's double-coin buff events, and
 * forces the gold effect's particle systems into local simulation space. Each frame Update polls
 * spell and upgrade state and starts or stops the speed-boost and gold effects only when their
 * running state has to change. OnDestroy detaches the spell-event handlers.
 */
using UnityEngine;

public class ActorVisualMonster : ActorVisualNommie
{
    #region Constants



    private const string DEBUG_LOG_PREFIX = "ActorVisualMonster - ";



    #endregion

    #region Data



    public GameObject                       _fxBezerker;
    public ParticleSystem[]                 _fxToPlayOnBezerker;

    public GameObject                       _goldSpellObj;

    private GoldSpellFX                     _goldEffectFX;
    private float                           _goldEffectTimeActive;

    protected ActorDataMonster              _actorDataMonster;
    private SpeedBoostSpellFX               _speedBoostSpellFX;

    #endregion

    #region From ActorVisualNommie...



    protected override void Awake()
    {
        base.Awake();

        _speedBoostSpellFX = GetComponentInChildren<SpeedBoostSpellFX>();
        _actorDataMonster = GetComponent<ActorDataMonster>();

        //||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||
        //||     SPELLS SECTION
        //||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||

        SpellBase spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.BEZERKER_MODE);
        // GetSpellInstance can return null, so each subscription is guarded.
        if (spell != null)
        {
            spell._OnCast += OnBezerkerSpellCast;
        }

        if (_goldSpellObj != null)
        {
            _goldEffectFX = _goldSpellObj.GetComponent<GoldSpellFX>();
        }

        spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.DOUBLE_COINS);
        if (spell != null)
        {
            spell._OnCast += OnCoinsSpellCast;

            // The DOUBLE_COINS instance must be a SpellTimed, since the direct cast throws
            // otherwise; its active time is read once here.
            SpellTimed spellAsTimed = (SpellTimed)spell;
            _goldEffectTimeActive = spellAsTimed._pTimeActive;

            spellAsTimed._OnTimedSpellFinished += OnCoinsSpellEnd;
        }

        // The upgrade controller may be absent; when present, its buff-finished event is routed to
        // the same end handler as the spell's finish.
        if (ControllerUpgrades.instance != null)
        {
            ControllerUpgrades.instance._OnDoubleCoinBuff += OnDoubleCoinBuff;
            ControllerUpgrades.instance._OnDoubleCoinBuffFinished += OnCoinsSpellEnd;
        }

        // OK so this isn't the "best" solution, but i'm explicitly setting the simulation space for these
        // two particle systems. If we ever get heavy gold/double coins usage then feel free to re-export
        // assets to include setting it from there.

        if (_goldEffectFX != null)
        {
            // MainModule is a struct view onto its particle system, so setting properties on these
            // copies still changes the systems themselves.
            ParticleSystem.MainModule startModule = _goldEffectFX._pStartParticles.GetComponent<ParticleSystem>().main;
            ParticleSystem.MainModule loopModule = _goldEffectFX._pLoopParticles.GetComponent<ParticleSystem>().main;

            startModule.simulationSpace = ParticleSystemSimulationSpace.Local;
            loopModule.simulationSpace = ParticleSystemSimulationSpace.Local;
        }
    }

    protected override void Update()
    {
        base.Update();

        HandleSpeedBoostVisuals();
        HandleDoubleCoinVisuals();
    }

    /// <summary>
    /// Begin and End are called only on a change, checked through _pIsRunning, so the effect is not
    /// restarted every frame while the spell stays active.
    /// </summary>
    private void HandleSpeedBoostVisuals()
    {
        if (ControllerSpells.IsSpellActive(ControllerSpells.eSpells.BEZERKER_MODE))
        {
            if (_speedBoostSpellFX != null && _speedBoostSpellFX._pIsRunning == false)
            {
                _speedBoostSpellFX.Begin();
            }
        }
        else
        {
            if (_speedBoostSpellFX != null && _speedBoostSpellFX._pIsRunning == true)
            {
                _speedBoostSpellFX.End();
            }
        }
    }

    private void HandleDoubleCoinVisuals()
    {
        // The gold effect follows the remaining double-gold duration from the upgrade controller,
        // and any positive duration keeps it running.
        if (ControllerUpgrades._pDoubleGoldDuration > 0f)
        {
            if (_goldEffectFX != null && _goldEffectFX._pIsRunning == false)
            {
                _goldEffectFX.Begin();
            }

            return;
        }

        if (_goldEffectFX != null && _goldEffectFX._pIsRunning == true)
        {
            _goldEffectFX.End();
        }
    }

    /// <summary>
    /// Removes the spell handlers added in Awake, using the same lookups, null checks and cast to
    /// SpellTimed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        SpellBase spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.BEZERKER_MODE);
        if (spell != null)
        {
            spell._OnCast -= OnBezerkerSpellCast;
        }

        spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.DOUBLE_COINS);
        if (spell != null)
        {
            spell._OnCast -= OnCoinsSpellCast;
            SpellTimed spellAsTimed = (SpellTimed)spell;
            spellAsTimed._OnTimedSpellFinished -= OnCoinsSpellEnd;
        }
    }

    /// <summary>
    /// Overridden with an empty body, so the base version never runs for monsters; spell visuals
    /// come from the two Handle methods instead.
    /// </summary>
    protected override void UpdateSpellEffects()
    {
    }

    #endregion

    #region Spell Event Handling
    // Unity methods - eventually multiple spell visuals could subscribe to eachevent
    // so I think it's saner to have the handler methods in here.

    private void OnBezerkerSpellCast()
    {
    }

    private void OnCoinsSpellCast()
    {
    }

    private void OnDoubleCoinBuff()
    {

    }

    private void OnCoinsSpellEnd()
    {
    }


    #endregion
}
