/*
 * Handles a menu button press by replaying the slot's animation, opening the customise screen as a
 * popup overlay when configured for that, and firing a light haptic.
 */
using UnityEngine;

public class MenuSlot : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[MenuSlot] ";

    private enum eSlotFunction
    {
        CUSTOMISE,
        NOTIFICATIONS
    }

    [SerializeField]
    private eSlotFunction _function;

    private Animation _animation;

    private void Awake()
    {
        // Stays null when no Animation component exists, and OnBtnPressed then skips playback.
        _animation = GetComponent<Animation>();
    }

    public void OnBtnPressed()
    {
        if (_animation != null)
        {
            // Rewinding first restarts the clip from its start on repeated presses.
            _animation.Rewind();
            _animation.Play();
        }

        switch (_function)
        {
            case eSlotFunction.CUSTOMISE:
                if (Screen_Customise._pInstance != null)
                {
                    Facades<ScreenFacade>.Instance?.ShowPopupOverlay(Screen_Customise._pInstance, null, null);
                }
                break;

            case eSlotFunction.NOTIFICATIONS:
                break;
        }

        // Runs after the switch, whichever function is set.
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }
}
