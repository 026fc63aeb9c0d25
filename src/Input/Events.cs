/*
 * Defines the input events Manager produces. Key down, up and press events carry a key code and a
 * copy of the special-key states, and mouse down, up, click and move events carry positions. Key
 * codes below 23 are SpecialKeys codes and codes from 47 up are XNA key values, so one byte field
 * serves both. Transform returns an event relative to a parent origin: key events return
 * themselves, while each mouse event returns a new instance with shifted positions and leaves the
 * original untouched.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlayWithYourPeas.Input
{
    public abstract class Event
    {
        #region Methods

        /// <summary>
        /// Key events carry no position, so the default returns this same instance.
        /// </summary>
        public virtual Input.Event Transform(Vector2 parentCoord)
        {
            return this;
        }

        #endregion
    }
    /// <summary>
    /// Manager raises this once when a key is released, after its KeyUpEvent.
    /// </summary>
    public class KeyPressEvent : Event
    {
        #region Class Variables

        private byte mKey;
        /// <summary>
        /// Sized for the 23 special keys. The constructor copies into it, so a longer source array
        /// makes CopyTo throw and a shorter one leaves the remaining flags false.
        /// </summary>
        private bool[] mSpecialKeys = new bool[(int)SpecialKeys.Count];

        #endregion
        #region Properties

        public byte Key
        {
            get { return mKey; }
        }
        public bool IsCharacter
        {
            // True for codes from 47 up, which covers the numerals and letters Manager sends, and
            // for SPACE; the other special keys are not characters.
            get { return mKey >= 47 || mKey == (byte)SpecialKeys.SPACE; }
        }
        public bool IsSpecialKey
        {
            get { return mKey < (byte)SpecialKeys.Count; }
        }
        public char KeyAsCharacter
        {
            get
            {
                // SPACE is tested first because its code is below 23 and would otherwise be
                // returned as a raw char.
                if (mKey == (byte)SpecialKeys.SPACE)
                {
                    return ' ';
                }
                else if (mKey <= (byte)Keys.D9 || IsSpecialKeyDown(SpecialKeys.LEFT_SHIFT) || IsSpecialKeyDown(SpecialKeys.RIGHT_SHIFT))
                {
                    // Codes up to D9, including the numerals, are returned as they are whatever
                    // the shift state. Letters are returned as they are only while either shift
                    // key is down; otherwise they come back as the key code plus 32.
                    return (char)mKey;
                }
                else
                {
                    return (char)(mKey + 32);
                }
            }
        }
        public SpecialKeys KeyAsSpecialKey
        {
            // A plain cast, meaningful only when IsSpecialKey is true.
            get { return (SpecialKeys)mKey; }
        }

        #endregion
        #region Ctors

        public KeyPressEvent(byte key, bool[] specialKeys)
        {
            mKey = key;
            // Copies the caller's array, so Manager can reuse one array for every event of a poll.
            specialKeys.CopyTo(mSpecialKeys, 0);
        }

        #endregion
        #region Methods

        public bool IsSpecialKeyDown(SpecialKeys key)
        {
            // Indexes the copied flags by SpecialKeys code; codes of 23 and above throw.
            return mSpecialKeys[(byte)key];
        }

        #endregion
    }
    /// <summary>
    /// Same layout and helpers as KeyPressEvent, raised when a key goes from up to down.
    /// </summary>
    public class KeyDownEvent : Event
    {
        #region Class Variables

        private byte mKey;
        private bool[] mSpecialKeys = new bool[(int)SpecialKeys.Count];

        #endregion
        #region Properties

        public byte Key
        {
            get { return mKey; }
        }
        public bool IsCharacter
        {
            get { return mKey >= 47 || mKey == (byte)SpecialKeys.SPACE; }
        }
        public bool IsSpecialKey
        {
            get { return mKey < (byte)SpecialKeys.Count; }
        }
        public char KeyAsCharacter
        {
            get
            {
                if (mKey == (byte)SpecialKeys.SPACE)
                {
                    return ' ';
                }
                else if (mKey <= (byte)Keys.D9 || IsSpecialKeyDown(SpecialKeys.LEFT_SHIFT) || IsSpecialKeyDown(SpecialKeys.RIGHT_SHIFT))
                {
                    return (char)mKey;
                }
                else
                {
                    return (char)(mKey + 32);
                }
            }
        }
        public SpecialKeys KeyAsSpecialKey
        {
            get { return (SpecialKeys)mKey; }
        }

        #endregion
        #region Ctors

        public KeyDownEvent(byte key, bool[] specialKeys)
        {
            mKey = key;
            specialKeys.CopyTo(mSpecialKeys, 0);
        }

        #endregion
        #region Methods

        public bool IsSpecialKeyDown(SpecialKeys key)
        {
            return mSpecialKeys[(byte)key];
        }

        #endregion
    }
    /// <summary>
    /// Same layout and helpers as KeyPressEvent, raised when a key goes from down to up, just
    /// before the matching KeyPressEvent.
    /// </summary>
    public class KeyUpEvent : Event
    {
        #region Class Variables

        private byte mKey;
        private bool[] mSpecialKeys = new bool[(int)SpecialKeys.Count];

        #endregion
        #region Properties

        public byte Key
        {
            get { return mKey; }
        }
        public bool IsCharacter
        {
            get { return mKey >= 47 || mKey == (byte)SpecialKeys.SPACE; }
        }
        public bool IsSpecialKey
        {
            get { return mKey < (byte)SpecialKeys.Count; }
        }
        public char KeyAsCharacter
        {
            get
            {
                if (mKey == (byte)SpecialKeys.SPACE)
                {
                    return ' ';
                }
                else if (mKey <= (byte)Keys.D9 || IsSpecialKeyDown(SpecialKeys.LEFT_SHIFT) || IsSpecialKeyDown(SpecialKeys.RIGHT_SHIFT))
                {
                    return (char)mKey;
                }
                else
                {
                    return (char)(mKey + 32);
                }
            }
        }
        public SpecialKeys KeyAsSpecialKey
        {
            get { return (SpecialKeys)mKey; }
        }

        #endregion
        #region Ctors

        public KeyUpEvent(byte key, bool[] specialKeys)
        {
            mKey = key;
            specialKeys.CopyTo(mSpecialKeys, 0);
        }

        #endregion
        #region Methods

        public bool IsSpecialKeyDown(SpecialKeys key)
        {
            return mSpecialKeys[(byte)key];
        }

        #endregion
    }
    /// <summary>
    /// Raised on a button release together with a MouseUpEvent at the same position.
    /// </summary>
    public class MouseClickEvent : Event
    {
        #region Class Variables

        private Vector2 mPosition;
        private MouseButtons mButton;

        #endregion
        #region Properties

        public Vector2 Position
        {
            get { return mPosition; }
        }
        public MouseButtons Button
        {
            get { return mButton; }
        }

        #endregion
        #region Ctors

        public MouseClickEvent(Vector2 position, MouseButtons button)
        {
            mPosition = position;
            mButton = button;
        }
        public MouseClickEvent(MouseClickEvent e, Vector2 parentCoord)
        {
            // Subtracting the parent origin makes the position relative to the parent: a click at
            // (100, 50) under a parent at (30, 20) becomes (70, 30).
            mPosition = e.Position - parentCoord;
            mButton = e.Button;
        }

        #endregion
        #region Methods

        public override Input.Event Transform(Vector2 parentCoord)
        {
            // Returns a new event, so the same original can be transformed again for another
            // parent.
            return new MouseClickEvent(this, parentCoord);
        }

        #endregion
    }
    public class MouseMoveEvent : Event
    {
        #region Class Variables

        private Vector2 mPosition;
        private Vector2 mLastPosition;

        #endregion
        #region Properties

        public Vector2 Position
        {
            get { return mPosition; }
        }
        public Vector2 LastPosition
        {
            get { return mLastPosition; }
        }

        #endregion
        #region Ctors

        public MouseMoveEvent(Vector2 position, Vector2 lastPosition)
        {
            mPosition = position;
            mLastPosition = lastPosition;
        }
        public MouseMoveEvent(MouseMoveEvent e, Vector2 parentCoord)
        {
            mPosition = e.Position - parentCoord;
            // Both positions shift by the same amount, so the movement between them is unchanged.
            mLastPosition = e.LastPosition - parentCoord;
        }

        #endregion
        #region Methods

        public override Input.Event Transform(Vector2 parentCoord)
        {
            return new MouseMoveEvent(this, parentCoord);
        }

        #endregion
    }
    public class MouseDownEvent : Event
    {
        #region Class Variables

        private Vector2 mPosition;
        private MouseButtons mButton;

        #endregion
        #region Properties

        public Vector2 Position
        {
            get { return mPosition; }
        }
        public MouseButtons Button
        {
            get { return mButton; }
        }

        #endregion
        #region Ctors

        public MouseDownEvent(Vector2 position, MouseButtons button)
        {
            mPosition = position;
            mButton = button;
        }
        public MouseDownEvent(MouseDownEvent e, Vector2 parentCoord)
        {
            mPosition = e.Position - parentCoord;
            mButton = e.Button;
        }

        #endregion
        #region Methods

        public override Input.Event Transform(Vector2 parentCoord)
        {
            return new MouseDownEvent(this, parentCoord);
        }

        #endregion
    }
    public class MouseUpEvent : Event
    {
        #region Class Variables

        private Vector2 mPosition;
        private MouseButtons mButton;

        #endregion
        #region Properties

        public Vector2 Position
        {
            get { return mPosition; }
        }
        public MouseButtons Button
        {
            get { return mButton; }
        }

        #endregion
        #region Ctors

        public MouseUpEvent(Vector2 position, MouseButtons button)
        {
            mPosition = position;
            mButton = button;
        }
        public MouseUpEvent(MouseUpEvent e, Vector2 parentCoord)
        {
            mPosition = e.Position - parentCoord;
            mButton = e.Button;
        }

        #endregion
        #region Methods

        public override Input.Event Transform(Vector2 parentCoord)
        {
            return new MouseUpEvent(this, parentCoord);
        }

        #endregion
    }
}
