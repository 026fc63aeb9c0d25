/*
 * Edits a single line of text and draws it with a blinking cursor. Character key presses append up
 * to MaxLength, and backspace drops the last character. Both reset mCursorFlashTime, which Update
 * advances and OnActivate also zeroes, so the cursor shows right after typing or gaining focus.
 * Display draws a sunken white box, the longest tail of the text that fits, and the cursor while
 * active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PlayWithYourPeas.Input;

namespace PlayWithYourPeas.UI.Widgets
{
	public class Textbox : Widget
	{
		/// <summary>
		/// Text exposes this read-only; in this class, only key input changes it.
		/// </summary>
		private string mText = "";
		/// <summary>
		/// Stays zero after the parameterless constructor until MaxLength is set, and while it is
		/// zero no characters are accepted.
		/// </summary>
		private int mMaxLength;

		private float mCursorFlashTime;

		public string Text
		{
			get { return mText; }
		}

		public int MaxLength
		{
			get { return mMaxLength; }
			set { mMaxLength = value; }
		}


		public Textbox() : base()
		{
		}

		public Textbox(string name, int maxLength) : base(name)
		{
			mMaxLength = maxLength;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			mCursorFlashTime = 0.0f;
		}

		public override bool ProcessInput(Event inputEvent)
		{
            KeyPressEvent keyEvent = inputEvent as KeyPressEvent;
			if (keyEvent != null)
			{
				if (keyEvent.IsCharacter)
				{
					if (mText.Length < mMaxLength)
					{
						mText += keyEvent.KeyAsCharacter;
					}
					mCursorFlashTime = 0.0f;
					// Returns true even when the box is full, so a rejected character is still
					// consumed.
					return true;
				}
				else if (keyEvent.IsSpecialKey && keyEvent.KeyAsSpecialKey == SpecialKeys.BACKSPACE)
				{
					if (mText.Length > 0)
					{
						mText = mText.Substring(0,mText.Length - 1);
					}
					mCursorFlashTime = 0.0f;
					return true;
				}
			}
			return base.ProcessInput(inputEvent);
		}

		public override void Update(float elapsedSeconds)
		{
			mCursorFlashTime += elapsedSeconds;
			base.Update(elapsedSeconds);
		}

		public override void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font)
		{
			Vector2 tl = parentCoord + Position;
			Vector2 br = tl + Size;
			Vector2 tr = new Vector2(br.X, tl.Y);
			Vector2 bl = new Vector2(tl.X, br.Y);

			primitiveBatch.Begin(PrimitiveType.TriangleList);
			primitiveBatch.AddVertex(tl, Color.White);
			primitiveBatch.AddVertex(tr, Color.White);
			primitiveBatch.AddVertex(br, Color.White);
			primitiveBatch.AddVertex(tl, Color.White);
			primitiveBatch.AddVertex(br, Color.White);
			primitiveBatch.AddVertex(bl, Color.White);
			primitiveBatch.End();

			primitiveBatch.Begin(PrimitiveType.LineList);
			primitiveBatch.AddVertex(tl, Color.Black);
			primitiveBatch.AddVertex(tr, Color.Gray);
			primitiveBatch.AddVertex(tl, Color.Black);
			primitiveBatch.AddVertex(bl, Color.Gray);
			primitiveBatch.AddVertex(tr, Color.LightGray);
			primitiveBatch.AddVertex(br, Color.White);
			primitiveBatch.AddVertex(bl, Color.LightGray);
			primitiveBatch.AddVertex(br, Color.White);
			primitiveBatch.End();

			// determine the substring that can fit into the client region (and remember where the text is!)
			Vector2 lineSize = font.MeasureString(" ");
			Vector2 lineSizeY = new Vector2(0, lineSize.Y);

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			Vector2 textSize;
			string actualText = mText;
			int textLength = mText.Length;
			// Leading characters are dropped one at a time until the rest is narrower than the
			// box: with Size.X 50, if "hello" measures 60 and "ello" measures 48, "ello" is shown.
			do
			{
				actualText = mText.Substring(mText.Length - textLength);
				textSize = font.MeasureString(actualText);
				textLength--;
			}
			while (textSize.X >= Size.X);

			// The cursor goes at the right end of the shown text.
			Vector2 cursorPos = new Vector2(textSize.X, 0);
			Vector2 textClientPos = new Vector2(0, Size.Y);
			// The text starts at the box's left edge and is centered vertically using the height
			// of a space.
			Vector2 textPos = parentCoord + Position + textClientPos / 2 - lineSizeY / 2;
			textPos.X = (int)textPos.X;
			textPos.Y = (int)textPos.Y;
			spriteBatch.DrawString(font, actualText, textPos, Color.Black);
			spriteBatch.End();

			if (IsActive)
			{
				// draw the cursor (cycle every 1.2 sec)
				float mod = mCursorFlashTime % 1.2f;
				// The cursor is shown for the first half of each cycle: 1.5 s gives mod 0.3
				// (shown), and 1.9 s gives 0.7 (hidden).
				if (mod < 0.6f)
				{
					primitiveBatch.Begin(PrimitiveType.LineList);
					Vector2 cursorTop = textPos + cursorPos;
					Vector2 cursorBottom = cursorTop + lineSizeY;

					// Two one-pixel vertical lines side by side make a cursor two pixels wide.
					for (int i = 0; i < 2; i++)
					{
						primitiveBatch.AddVertex(cursorTop, Color.Black);
						primitiveBatch.AddVertex(cursorBottom, Color.Black);
						cursorTop.X += 1;
						cursorBottom.X += 1;
					}

					primitiveBatch.End();
				}
			}
		}
	}
}
