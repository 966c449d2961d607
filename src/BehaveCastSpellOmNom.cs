/*
 * Defines the OmNom spell-casting behaviour, identified by its type id and bound to an OmNom brain
 * and actor. A table maps each spell to an animation index. Each update walks the owner chain from
 * actor to visual character to movement system, stopping at the first missing link. Initialisation
 * does the same null checks and stores no state.
 */
using System.Collections.Generic;
using UnityEngine;

public class BehaveCastSpellOmNom : BehaveBase
{
    /// <summary>
    /// Animation index per spell, from 0 to 3; indices are shared across spell groups, e.g.
    /// SPAWN_RATE, MAGICIAN, KINGS_GIFT and BEZERKER_MODE all map to 0.
    /// </summary>
    private Dictionary<ControllerSpells.eSpells, int> _animationSpellDict;

    public override int _pBehaviourType
    {
        get { return (int)eOmNomBehaviourType.CAST_SPELL; }
    }

    protected BrainOmNom _pOwnerBrainOmNom
    {
        get { return _pOwnerBrain as BrainOmNom; }
    }

    protected ActorLogicOmNom _pOwnerActorOmNom
    {
        get { return _pOwnerActor as ActorLogicOmNom; }
    }

    public BehaveCastSpellOmNom()
    {
        _animationSpellDict = new Dictionary<ControllerSpells.eSpells, int>()
        {
            { ControllerSpells.eSpells.SPAWN_RATE, 0 },
            { ControllerSpells.eSpells.SCALE_ENEMIES, 1 },
            { ControllerSpells.eSpells.WHIRL_WIND, 2 },
            { ControllerSpells.eSpells.FRUIT_POP, 3 },

            { ControllerSpells.eSpells.MAGICIAN, 0 },
            { ControllerSpells.eSpells.CATS_SPEED, 1 },
            { ControllerSpells.eSpells.HARVEST_TIME, 2 },
            { ControllerSpells.eSpells.FRUIT_PARTY, 3 },

            { ControllerSpells.eSpells.KINGS_GIFT, 0 },

            { ControllerSpells.eSpells.BEZERKER_MODE, 0 },
        };
    }

    public override void InitialiseData(object[] initData = null)
    {
        // Each guard returns at the first missing link, so nothing is set up unless brain, actor
        // and an OmNom actor all exist.
        if (_pOwnerBrain == null)
        {
            return;
        }

        if (_pOwnerBrain._pOwnerActor == null)
        {
            return;
        }

        if (_pOwnerActorOmNom == null)
        {
            return;
        }
    }

    protected override void OnUpdate()
    {
        if (_pHasOwner == false)
        {
            return;
        }

        if (_pOwnerActorOmNom == null)
        {
            return;
        }

        if (_pOwnerActorOmNom._pActorVisualCharacter == null)
        {
            return;
        }

        // Last link in the chain owner, OmNom actor, visual character, movement system; a null at
        // any step ends the update.
        var _pMovSysOmNom = _pOwnerActorOmNom._pActorVisualCharacter._pMovementSystem;
        if (_pMovSysOmNom == null)
        {
            return;
        }
    }

    protected override void OnFixedUpdate()
    {
        
    }

    protected override void OnLateUpdate()
    {
        
    }

    protected override void OnShutdown()
    {
        
    }

    protected override void OnPause()
    {
        
    }

    protected override void OnUnPause()
    {
        
    }

}
