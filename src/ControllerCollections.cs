/// <summary>
/// The collectables that fly from the field to the HUD when picked up; ScreenInRoom gives each
/// kind the HUD target it flies to (GetCollectionDestTransform).
/// </summary>
public static class ControllerCollections
{
    public enum eCollectionType
    {
        COIN_GOLD,
        COIN_SILVER,
        SOUL,
        GEM,
        DUST,
    }
}
