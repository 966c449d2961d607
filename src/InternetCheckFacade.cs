/// <summary>
/// Whether the internet can be reached, as the scene's reachability verifier last found it; with no
/// verifier in the scene the device counts as offline.
/// </summary>
public static class InternetCheckFacade
{
	public static bool _pIsOnline
	{
		get
		{
			return InternetReachabilityVerifier.Instance != null
				&& InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
		}
	}
}
