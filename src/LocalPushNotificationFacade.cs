/// <summary>
/// The device's local notifications: on this phone they are allowed (the user has not turned
/// them off).
/// </summary>
public class LocalPushNotificationFacade
{
    private static readonly LocalPushNotificationFacade _instance = new LocalPushNotificationFacade();

    public static LocalPushNotificationFacade _pInstance
    {
        get { return _instance; }
    }

    public bool _pAreLocalNotificationsEnabled
    {
        get { return true; }
    }
}
