namespace PrinoLix.Ads {
public static class AdType {
	/// <summary>
	/// Every EAdType value except NULL.
	/// </summary>
	public static readonly EAdType[] AD_TYPES = global::EnumUtils.CreateValueArray<EAdType>(new EAdType[] { EAdType.NULL });
}
}
