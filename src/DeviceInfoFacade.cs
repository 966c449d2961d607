/// <summary>
/// What kind of device the game runs on: a phone.
/// </summary>
public static class DeviceInfoFacade
{
    public static bool _pIsTablet
    {
        get { return false; }
    }

    public static bool _pIsMobile
    {
        get { return true; }
    }
}
