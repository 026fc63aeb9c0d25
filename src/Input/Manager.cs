/*
 * Polls the keyboard and mouse on each call to Update and turns the difference from the previous
 * poll into a list of input events. Only the mapped special keys, the numerals D0 to D9 and the
 * letters A to Z are checked. For each of them, a change to down gives a KeyDownEvent, and a
 * change to up gives a KeyUpEvent followed by a KeyPressEvent. Every key event carries a snapshot
 * of which special keys are down in this poll. The left, right and middle buttons get the same
 * down, up and click handling, and any change of pointer position gives a MouseMoveEvent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlayWithYourPeas.Input
{
    public class Manager
    {
        #region Class Variables

        /// <summary>
        /// Each row pairs a SpecialKeys code (column 0) with the XNA key it is read from (column
        /// 1); special key events carry the column 0 code, not the XNA value. The column 0 codes
        /// index an array sized by the row count, so each must be below 23, matching the 23-entry
        /// arrays the key events copy into.
        /// </summary>
        private byte[,] kKeyMappings = new byte[,] {
            { (byte)SpecialKeys.LEFT_SHIFT, (byte)Keys.LeftShift },
            { (byte)SpecialKeys.RIGHT_SHIFT, (byte)Keys.RightShift },
            { (byte)SpecialKeys.LEFT_ALT, (byte)Keys.LeftAlt },
            { (byte)SpecialKeys.RIGHT_ALT, (byte)Keys.RightAlt },
            { (byte)SpecialKeys.LEFT_CONTROL, (byte)Keys.LeftControl },
            { (byte)SpecialKeys.RIGHT_CONTROL, (byte)Keys.RightControl },
            { (byte)SpecialKeys.ENTER, (byte)Keys.Enter },
            { (byte)SpecialKeys.TAB, (byte)Keys.Tab },
            { (byte)SpecialKeys.ESCAPE, (byte)Keys.Escape },
            { (byte)SpecialKeys.ARROW_UP, (byte)Keys.Up },
            { (byte)SpecialKeys.ARROW_DOWN, (byte)Keys.Down },
            { (byte)SpecialKeys.ARROW_LEFT, (byte)Keys.Left },
            { (byte)SpecialKeys.ARROW_RIGHT, (byte)Keys.Right },
            { (byte)SpecialKeys.PAUSE, (byte)Keys.Pause },
            { (byte)SpecialKeys.INSERT, (byte)Keys.Insert },
            { (byte)SpecialKeys.DELETE, (byte)Keys.Delete },
            { (byte)SpecialKeys.HOME, (byte)Keys.Home },
            { (byte)SpecialKeys.END, (byte)Keys.End },
            { (byte)SpecialKeys.PAGE_UP, (byte)Keys.PageUp },
            { (byte)SpecialKeys.PAGE_DOWN, (byte)Keys.PageDown },
            { (byte)SpecialKeys.BACKSPACE, (byte)Keys.Back },
            { (byte)SpecialKeys.CAPS_LOCK, (byte)Keys.CapsLock },
            { (byte)SpecialKeys.SPACE, (byte)Keys.Space },
        };
        /// <summary>
        /// Snapshots from the previous Update, or from construction before the first one; each
        /// Update compares against them.
        /// </summary>
        private KeyboardState mLastKeyboardState;
        private MouseState mLastMouseState;

        #endregion
        #region Ctors, Copy Ctor, Dtor

        public Manager()
        {
            // Taking a snapshot here means keys and buttons already held when the manager is
            // created give no down events on the first Update.
            mLastKeyboardState = Keyboard.GetState();
            mLastMouseState = Mouse.GetState();
        }

        #endregion
        #region Methods

        public List<Event> Update()
        {
            // Events come out in a fixed order: special keys, then numerals, then letters, then
            // left, right and middle buttons, then movement.
            List<Event> events = new List<Event>(4);

            KeyboardState keyboardState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();

            bool[] specialKeysState = new bool[kKeyMappings.GetLength(0)];

            // Check special keys first
            for (int i = 0; i < kKeyMappings.GetLength(0); ++i)
            {
                // Modifier state is read from this poll before any event is built, so releasing
                // Left Shift yields a KeyUpEvent whose own LEFT_SHIFT flag is already false.
                specialKeysState[kKeyMappings[i, 0]] = keyboardState.IsKeyDown((Keys)kKeyMappings[i, 1]);
            }

            // OK now check each key (must be done for each set of keys because a switch statement isn't applicable here)
            // Check special keys
            for (int i = 0; i < kKeyMappings.GetLength(0); ++i)
            {
                Keys key = (Keys)kKeyMappings[i, 1];

                if (keyboardState.IsKeyUp(key))
                {
                    // Key is up, original key state matters
                    if (mLastKeyboardState.IsKeyDown(key))
                    {
                        // Key is now up, but it was down last time; send KeyUpEvents
                        events.Add(new KeyUpEvent(kKeyMappings[i, 0], specialKeysState));
                        // The press is reported on release, after the up event, with the same key
                        // code and modifier snapshot. Each event copies the shared array, so later
                        // writes to it do not reach events already built.
                        events.Add(new KeyPressEvent(kKeyMappings[i, 0], specialKeysState));
                    }
                    // else: Key is up, but it was up last time too; no event
                }
                else
                {
                    // Key is down, original key state matters
                    if (mLastKeyboardState.IsKeyUp(key))
                    {
                        // Key is now down, but it was up last time; send KeyDownEvents
                        events.Add(new KeyDownEvent(kKeyMappings[i, 0], specialKeysState));
                    }
                    // else: Key is down, but it was down last time too; send no event
                }
            }
            // Check numerals
            for (byte i = (byte)Keys.D0; i <= (byte)Keys.D9; ++i)
            {
                // Numeral and letter events carry the raw XNA key value cast to byte, unlike the
                // special keys above.
                Keys key = (Keys)i;

                if (keyboardState.IsKeyUp(key))
                {
                    // Key is up, original key state matters
                    if (mLastKeyboardState.IsKeyDown(key))
                    {
                        // Key is now up, but it was down last time; send KeyUpEvents
                        events.Add(new KeyUpEvent(i, specialKeysState));
                        events.Add(new KeyPressEvent(i, specialKeysState));
                    }
                    // else: Key is up, but it was up last time too; no event
                }
                else
                {
                    // Key is down, original key state matters
                    if (mLastKeyboardState.IsKeyUp(key))
                    {
                        // Key is now down, but it was up last time; send KeyDownEvents
                        events.Add(new KeyDownEvent(i, specialKeysState));
                    }
                    // else: Key is down, but it was down last time too; send no event
                }
            }
            // Check alphabet
            for (byte i = (byte)Keys.A; i <= (byte)Keys.Z; ++i)
            {
                Keys key = (Keys)i;

                if (keyboardState.IsKeyUp(key))
                {
                    // Key is up, original key state matters
                    if (mLastKeyboardState.IsKeyDown(key))
                    {
                        // Key is now up, but it was down last time; send KeyUpEvents
                        events.Add(new KeyUpEvent(i, specialKeysState));
                        events.Add(new KeyPressEvent(i, specialKeysState));
                    }
                    // else: Key is up, but it was up last time too; no event
                }
                else
                {
                    // Key is down, original key state matters
                    if (mLastKeyboardState.IsKeyUp(key))
                    {
                        // Key is now down, but it was up last time; send KeyDownEvents
                        events.Add(new KeyDownEvent(i, specialKeysState));
                    }
                    // else: Key is down, but it was down last time too; send no event
                }
            }

            // OK now check each button (every single time because no constitutable loop here)
            if (mouseState.LeftButton == ButtonState.Released)
            {
                // A release gives MouseUpEvent then MouseClickEvent at the pointer position of
                // this poll; nothing checks where the button was pressed.
                if (mLastMouseState.LeftButton == ButtonState.Pressed)
                {
                    events.Add(new MouseUpEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.LEFT));
                    events.Add(new MouseClickEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.LEFT));
                }
            }
            else
            {
                if (mLastMouseState.LeftButton == ButtonState.Released)
                {
                    events.Add(new MouseDownEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.LEFT));
                }
            }
            if (mouseState.RightButton == ButtonState.Released)
            {
                if (mLastMouseState.RightButton == ButtonState.Pressed)
                {
                    events.Add(new MouseUpEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.RIGHT));
                    events.Add(new MouseClickEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.RIGHT));
                }
            }
            else
            {
                if (mLastMouseState.RightButton == ButtonState.Released)
                {
                    events.Add(new MouseDownEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.RIGHT));
                }
            }
            if (mouseState.MiddleButton == ButtonState.Released)
            {
                if (mLastMouseState.MiddleButton == ButtonState.Pressed)
                {
                    events.Add(new MouseUpEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.MIDDLE));
                    events.Add(new MouseClickEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.MIDDLE));
                }
            }
            else
            {
                if (mLastMouseState.MiddleButton == ButtonState.Released)
                {
                    events.Add(new MouseDownEvent(new Vector2(mouseState.X, mouseState.Y), MouseButtons.MIDDLE));
                }
            }

            // Check mouse movement
            if (mouseState.X != mLastMouseState.X || mouseState.Y != mLastMouseState.Y)
            {
                // Both the new and the previous position are carried, so a handler can work out
                // how far the pointer moved.
                events.Add(new MouseMoveEvent(new Vector2(mouseState.X, mouseState.Y), new Vector2(mLastMouseState.X, mLastMouseState.Y)));
            }

            // Saving both snapshots last makes this poll the baseline for the next call; a key
            // pressed and released entirely between two calls produces no event.
            mLastKeyboardState = keyboardState;
            mLastMouseState = mouseState;

            return events;
        }

        #endregion
    }
}
