/*
 * Draws a single line of text inside the widget's Size, cutting characters off the end until it
 * fits. The text is always centred vertically and is centred horizontally when Centre is set.
 * Input and update go straight to the base widget.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas.UI.Widgets
{
    public class Label : Widget
    {
        #region Class Variables

        private string mText = "";
        private Color mColour = Color.Black;
        private bool mCentre;

        #endregion
        #region Properties

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }
        public bool Centre
        {
            get { return mCentre; }
            set { mCentre = value; }
        }
        public Color Colour
        {
            get { return mColour; }
            set { mColour = value; }
        }

        #endregion
        #region Ctors, Copy Ctor, Dtor

        public Label()
        {
            // Nothing to do
        }
        public Label(string name, string text, bool bCentre, Color colour)
            : base(name)
        {
            mText = text;
            mCentre = bCentre;
            mColour = colour;
        }

        #endregion
        #region Methods

        public override bool ProcessInput(Input.Event inputEvent)
        {
            return base.ProcessInput(inputEvent);
        }
        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
        }
        public override void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font)
        {
            // Begins and ends its own batch, so spriteBatch must not already be inside a Begin
            // call when Display runs.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Vector2 textSize;
            string text = mText;
            int textLength = mText.Length;
            // Keeps the longest leading part of the text that is narrower than Size.X. The loop
            // runs at least once, and Size.X must be positive, or the length drops below zero and
            // Substring throws.
            do
            {
                text = mText.Substring(0, textLength);
                textSize = font.MeasureString(text);
                textLength--;
            } while (textSize.X >= Size.X);

            Vector2 leftTextOffset = new Vector2(textSize.X, 0.0f);
            Vector2 topTextOffset = new Vector2(0.0f, textSize.Y);
            Vector2 leftCellOffset = new Vector2(Size.X, 0.0f);
            Vector2 topCellOffset = new Vector2(0.0f, Size.Y);
            Vector2 centreOffset = Vector2.Zero;
            if (mCentre)
            {
                // With Size (200, 40) and text measuring (120, 20), this offset is 40 across, and
                // the vertical terms below add 20 - 10 = 10 down.
                centreOffset = (leftCellOffset - leftTextOffset) / 2.0f;
            }
            Vector2 textPosition = parentCoord + Position + topCellOffset / 2.0f - topTextOffset / 2.0f + centreOffset;
            // Dropping the fractional part puts the text at whole pixel positions.
            textPosition.X = (int)textPosition.X;
            textPosition.Y = (int)textPosition.Y;
            spriteBatch.DrawString(font, text, textPosition, mColour);

            spriteBatch.End();
        }

        #endregion
    }
}
