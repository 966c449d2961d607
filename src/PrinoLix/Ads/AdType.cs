namespace PrinoLix.Ads {
public static class AdType {
	/// <summary>
	/// Every EAdType value except NONE.
	/// </summary>
	public static readonly EAdType[] AD_TYPES = global::EnumUtils.CreateValueArray<EAdType>(new EAdType[] { EAdType.NONE });
}
}
