/// <summary>
/// The pools of ObjectPoolProject, one per kind of often-made object.
/// </summary>
public enum ePooledObjects
{
	UI_COIN = 0,
	UI_GEM,
	UI_DUST,
	UI_CLAIM_REWARD,

	SPELL_FX_SPAWNRATE,
	SPELL_FX_SCALEENEMIES,
	SPELL_FX_COINSx2,
	SPELL_FX_BEZERKER,

	NOMMIE_RECALL_FX,
	FRUIT_DEATH_FX,
	FRUIT_SPLAT_FX,

	NUM_POOLS,
}
