/*
 * Drives an enemy's visuals in response to game events. Each hit fires a flinch trigger and hit
 * particles, swaps the whole model for the bitten one, picks a damage-stage model from normalised
 * health and plays a damage sound. Death plays a sound and spawns pooled effects at the enemy's
 * position. Every frame the gold materials and sparkles follow the global speed boost state, and
 * bosses start their spawn move on the first update. The damage and death sounds play only when no
 * in-room screen exists or it is showing, and only while the screen facade has a single active
 * flow.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ActorVisualEnemy : ActorVisualCharacter
{
	private const string DEBUG_LOG_PREFIX = "ActorVisualEnemy - ";

	// Appearance stuff.
	private const float HEALTH_NORM_FIRST_DAMAGE_STAGE = 0.9f;
	/// <summary>
	/// Health at or below this shows the last damage stage. The in-between stages share the span
	/// above it given by HEALTH_NORM_RANGE_OTHER_STAGES, which ends at about the first-stage
	/// threshold of 0.9.
	/// </summary>
	private const float HEALTH_NORM_LAST_DAMAGE_STAGE = 0.1f;
	private const float HEALTH_NORM_RANGE_OTHER_STAGES = 0.79999995f;
	/// <summary>
	/// Pool ids spawned at the enemy's position on death.
	/// </summary>
	[SerializeField]
	private ePooledObjects[] _pooledDeathFX = null;
	/// <summary>
	/// Renderers that swap to a gold material while the speed boost is active.
	/// </summary>
	[SerializeField]
	private List<MaterialSwapData> _goldRenderers = null;

	// Unity links.
	public ParticleSystem _hitFx = null;
	public GameObject _whole = null;
	public GameObject _bitten = null;
	/// <summary>
	/// Ordered from least to most damaged: index 0 is shown at high health and the last entry at
	/// low health.
	/// </summary>
	public List<GameObject> _damageStages = null;

	protected ActorDataEnemy _actorDataEnemy = null;
	protected ActorLogicEnemy _actorLogicEnemy = null;

	/// <summary>
	/// A plain cast, so it throws if the movement system is not a MovementSystemEnemy; null passes
	/// through.
	/// </summary>
	public MovementSystemEnemy _pMovementSystemEnemy
	{
		get
		{
			if (_pMovementSystem == null)
				return null;

			return (MovementSystemEnemy)_pMovementSystem;
		}
	}

	private int _pNumDamageStages
	{
		get
		{
			if (_damageStages == null)
				return 0;

			return _damageStages.Count;
		}
	}
	private bool _isFruitPopSpellActive = false;

	protected override void Awake()
	{
		base.Awake();

		_actorDataEnemy = GetComponent<ActorDataEnemy>();
		_actorLogicEnemy = GetComponent<ActorLogicEnemy>();

		// Walks backwards so RemoveAt does not shift entries not yet visited. Later code indexes
		// the stages without null checks.
		if (_damageStages != null)
		{
			for (int i = _damageStages.Count - 1; i >= 0; i--)
			{
				if (_damageStages[i] == null)
				{
					_damageStages.RemoveAt(i);
				}
			}
		}
		// Caches the renderer's current material as the one to restore when the boost ends.
		// Entries missing a renderer or gold material are skipped here and in swapping.
		if (_goldRenderers != null)
		{
			for(int i = 0; i < _goldRenderers.Count; ++i)
			{
				if(_goldRenderers[i] == null || _goldRenderers[i]._renderer == null || _goldRenderers[i]._matGold == null)
				{
					continue;
				}

				_goldRenderers[i]._matFruit = _goldRenderers[i]._renderer.material;
				_goldRenderers[i]._swapped = false;
			}
		}
	}

	protected override void Update()
	{
		// Bosses start the boss spawn move on their first update, separately from
		// StartSpawnProcedure.
		if (_firstUpdate)
		{
			if (_actorDataEnemy._pIsBoss && _pMovementSystem != null)
				_pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_BOSS_SPAWN, true, true);
		}

		// Runs before base.Update.
		UpdateGoldMaterialSwaps();

		base.Update();
	}

	public override void TakeDamage(float amount, Vector3 pos, Vector3 normal, int damageType = 0, int damagerId = -1)
	{
		base.TakeDamage(amount, pos, normal, damageType, damagerId);

		// try playing a flinch anim here, if the currently playing anim allows transition to Flinch
		if (_pMovementSystem != null && _pMovementSystem._pHasAnimatorValid)
			_pMovementSystem._pAnimatorOwner.SetTrigger("Flinch");

		if (_hitFx != null)
		{
			_hitFx.Play();
		}

		// One-time swap: after the first hit the whole model stays hidden.
		if (_whole != null && _bitten != null)
		{
			if (_whole.activeInHierarchy)
			{
				_whole.SetActive(false);
				_bitten.SetActive(true);
			}
		}

		if (_pNumDamageStages <= 1)
		{
			// do nothing, already showing whole
		}
		else
		{
			switch (_pNumDamageStages)
			{
				case 1:
				{
					// do nothing, already showing whole
					break;
				}
				// With two stages, the first hit moves to the damaged model and later hits leave
				// it there.
				case 2:
				{
					if (_damageStages[0].activeInHierarchy)
					{
						_damageStages[0].SetActive(false);
						_damageStages[1].SetActive(true);
					}
					break;
				}
				// Example with four stages: health 0.95 picks stage 0 and 0.05 picks stage 3.
				// Otherwise the 0.8 span splits into two slices of 0.4. Health 0.3 falls under 0.5
				// and picks stage 2, while 0.7 fails 0.5, passes 0.9 and picks stage 1.
				default:
				{
					// work out which stage we should be at
					float normHealth = _actorLogicEnemy._pHealthNormalised;
					int targetStage = 0;
					if (normHealth <= HEALTH_NORM_LAST_DAMAGE_STAGE)
					{
						targetStage = _pNumDamageStages - 1;
					}
					else if (normHealth >= HEALTH_NORM_FIRST_DAMAGE_STAGE)
					{
						targetStage = 0;
					}
					else
					{
						int numStagesInBetweenFirstAndLast = _pNumDamageStages - 2;
						float normRangeForOtherStages = HEALTH_NORM_RANGE_OTHER_STAGES / (float)numStagesInBetweenFirstAndLast;
						for (int i = 1; i <= numStagesInBetweenFirstAndLast; ++i)
						{
							if (normHealth < HEALTH_NORM_LAST_DAMAGE_STAGE + ((float)i * normRangeForOtherStages))
							{
								targetStage = _pNumDamageStages - 1 - i;
								break;
							}
						}
					}

					// ensure the correct stage is active
					for (int i = 0; i < _damageStages.Count; ++i)
					{
						// Only toggles objects whose active state differs, which leaves exactly
						// the target stage active.
						if (_damageStages[i].activeInHierarchy != (i == targetStage))
							_damageStages[i].SetActive((i == targetStage));
					}
				}
				break;
			}
		}

		// play a damage sound

		//	Checking for the existence of a screen instance removes the damage sound that gets played when the player
		//	completes a match. This has been reported as a bug by the client.
		if (ScreenInRoom._pInstance == null || ScreenInRoom._pInstance._pIsShowing)
		{
			// The damage sound also needs the actor logic to exist and be alive, and the sound
			// facade to exist.
			if (Facades<ScreenFacade>.Instance != null && !Facades<ScreenFacade>.Instance._pMoreThanOneFlowActive)
			{
				if (_actorLogic != null)
				{
					const string soundGroup = "GameFruitDamage";
					const string soundSubGroup = "SoundSpawnBehaviourBase";

					if (!_actorLogic._pIsDead && SoundFacade._pExists)
						SoundFacade._pInstance.PlayOneShotSFX(soundGroup, _pTargetPos, 0.0f, null, null, soundSubGroup);
				}
			}
		}
	}

	public override void OnDeath(bool quiet = false, int damageType = 0, int killerId = -1)
	{
		base.OnDeath(quiet, damageType, killerId);

		//	Checking for the existence of a screen instance removes the damage sound that gets played when the player
		//	completes a match. This has been reported as a bug by the client.
		if (ScreenInRoom._pInstance == null || ScreenInRoom._pInstance._pIsShowing)
		{
			if (Facades<ScreenFacade>.Instance != null && !Facades<ScreenFacade>.Instance._pMoreThanOneFlowActive)
			{
				const string soundGroup = "GameFruitDeath";
				const string soundSubGroup = "SoundSpawnBehaviourBase";

				if (SoundFacade._pExists)
					SoundFacade._pInstance.PlayOneShotSFX(soundGroup, _pTargetPos, 0.0f, null, null, soundSubGroup);
			}
		}

		// Each pooled effect is taken from the pool and placed at this transform's position, not
		// at _pTargetPos.
		if (_pooledDeathFX != null && _pooledDeathFX.Length > 0)
		{
			for (int i = 0; i < _pooledDeathFX.Length; ++i)
			{
				GameObject fxObj = ObjectPoolProject.GetObjectFromPool(_pooledDeathFX[i]);
				fxObj.transform.position = transform.position;
			}
		}
	}

	/// <summary>
	/// parameters is passed straight to PlayMove; nothing happens without a movement system.
	/// </summary>
	public void StartSpawnProcedure(object[] parameters = null, bool isMagicianSpell = false)
	{
		if (_movementSystem != null)
		{
			if(isMagicianSpell)
			{
				_movementSystem.PlayMove(MovementSystemBase.MOVE_ID_ENEMY_SPAWN_SPELL, true, true, parameters);
			}
			else
			{
				_movementSystem.PlayMove((_actorDataEnemy._pIsBoss ? MovementSystemBase.MOVE_ID_BOSS_SPAWN : MovementSystemBase.MOVE_ID_ENEMY_SPAWN), true, true, parameters);
			}
		}
	}

	/// <summary>
	/// Uses the same sound sub-group as the damage and death sounds, played at _pTargetPos.
	/// </summary>
	public void AnimEventPlaySound(string soundGroup)
	{
		if (SoundFacade._pExists)
			SoundFacade._pInstance.PlayOneShotSFX(soundGroup, _pTargetPos, 0.0f, null, null, "SoundSpawnBehaviourBase");
	}

	/// <summary>
	/// An empty override, so the base spell-effect update never runs for enemies.
	/// </summary>
	protected override void UpdateSpellEffects()
	{
		// Do nothing...
	}

	/// <summary>
	/// Compares each entry with the boost flag and acts only on a change, so materials and sparkles
	/// are set once per transition rather than every frame. Sparkles are synced even for entries
	/// whose renderer or gold material is missing.
	/// </summary>
	private void UpdateGoldMaterialSwaps()
	{
		if(_goldRenderers == null)
		{
			return;
		}

		bool isSpeedBoostActive = SpeedBoostController._pIsSpeedBoostActive;

		for(int i = 0; i < _goldRenderers.Count; ++i)
		{
			if(_goldRenderers[i] == null)
			{
				continue;
			}

			if(_goldRenderers[i]._goldSparkles != null)
			{
				if(isSpeedBoostActive != _goldRenderers[i]._goldSparkles.isPlaying)
				{
					if(isSpeedBoostActive)
					{
						_goldRenderers[i]._goldSparkles.Play();
					}
					else
					{
						_goldRenderers[i]._goldSparkles.Stop();
					}
				}
			}

			if(_goldRenderers[i]._renderer == null || _goldRenderers[i]._matGold == null)
			{
				continue;
			}

			if(_goldRenderers[i]._swapped != isSpeedBoostActive)
			{
				_goldRenderers[i]._renderer.material = isSpeedBoostActive ? _goldRenderers[i]._matGold : _goldRenderers[i]._matFruit;
				_goldRenderers[i]._swapped = isSpeedBoostActive;
			}
		}
	}

	/// <summary>
	/// Serializable so the inspector can edit the list. _swapped and _matFruit are runtime state
	/// set in Awake and hidden from the inspector.
	/// </summary>
	[Serializable]
	public class MaterialSwapData
	{
		public MeshRenderer _renderer = null;
		public Material _matGold = null;
		[HideInInspector]
		public bool _swapped = false;
		[HideInInspector]
		public Material _matFruit = null;
		public ParticleSystem _goldSparkles = null;
	}
}
