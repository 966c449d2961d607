/// <summary>
/// The build's identity. _pBundleVersion is the version shown to the player; _pVersion is the
/// store's integer version code and _pBambooVersion the build server's build number, both as
/// strings (the remote config parses them to compare with its minimums).
/// </summary>
public static class AnvilBuildInfo
{
    public static string _pBundleId
    {
        get { return "com.example.mergegame"; }
    }

    public static string _pBundleVersion
    {
        get { return "1.0.0"; }
    }

    public static string _pVersion
    {
        get { return "1"; }
    }

    public static string _pBambooVersion
    {
        get { return "1"; }
    }
}
