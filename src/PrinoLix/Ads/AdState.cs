/*
 * Holds a static array of EAdState values, built once at type initialisation.
 */
namespace PrinoLix.Ads {
public static class AdState {
	public static readonly EAdState[] AD_STATES = global::EnumUtils.CreateValueArray<EAdState>(null);
}
}
