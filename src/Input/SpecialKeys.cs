/*
 * Numbers the non-character keys from zero. Count is how many there are, and Invalid reuses that
 * value, so it matches no real key.
 */
namespace PlayWithYourPeas.Input
{
    public enum SpecialKeys
    {
        LEFT_SHIFT = 0,
        RIGHT_SHIFT,
        LEFT_ALT,
        RIGHT_ALT,
        LEFT_CONTROL,
        RIGHT_CONTROL,
        ENTER,
        TAB,
        ESCAPE,
        ARROW_UP,
        ARROW_DOWN,
        ARROW_LEFT,
        ARROW_RIGHT,
        PAUSE,
        INSERT,
        DELETE,
        HOME,
        END,
        PAGE_UP,
        PAGE_DOWN,
        BACKSPACE,
        CAPS_LOCK,
        SPACE,
        Count,
        Invalid = Count
    }
}
