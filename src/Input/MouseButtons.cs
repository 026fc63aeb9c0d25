/*
 * Numbers the three mouse buttons from zero; Invalid shares Count's value.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PlayWithYourPeas.Input
{
    public enum MouseButtons
    {
        LEFT = 0,
        RIGHT,
        MIDDLE,
        Count,
        Invalid = Count
    }
}
