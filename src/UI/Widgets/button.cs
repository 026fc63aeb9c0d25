/*
 * Draws a push button and turns input into its OnClick event. ProcessInput fires OnClick for a
 * left click inside the button or for Enter while it is active, and otherwise tracks the left
 * mouse button in mIsDown. Display reads mIsDown to choose a raised or sunken bevel and to shift
 * the focus rectangle and label two pixels down and right. Position, Size and IsActive come from
 * the Widget base.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PlayWithYourPeas.Input;

namespace PlayWithYourPeas.UI.Widgets
{
	public class Button : Widget
	{
		/// <summary>
		/// Raised with the click position for mouse clicks and with a zero vector for Enter
		/// presses.
		/// </summary>
		public event EventHandler<ButtonEventArgs> OnClick;

		private string mLabel;
		/// <summary>
		/// True from a left mouse down inside the button until the next left mouse up; Display uses
		/// it for the sunken look.
		/// </summary>
		private bool mIsDown = false;

		public string Label
		{
			get { return mLabel; }
			set { mLabel = value; }
		}

		public Button()
			: base()
		{
		}

		public Button(string name, string label)
			: base(name)
		{
			mLabel = label;
		}

		public override bool ProcessInput(Input.Event inputEvent)
		{
			MouseClickEvent clickEvent = inputEvent as MouseClickEvent;
			// Enter only counts while the button is active; otherwise keyDownEvent stays null and
			// the key falls through to the base.
			KeyDownEvent keyDownEvent = (IsActive) ? inputEvent as KeyDownEvent : null;

			if ((clickEvent != null && clickEvent.Button == MouseButtons.LEFT && IsPositionInClientArea(clickEvent.Position)) ||
				(keyDownEvent != null && keyDownEvent.IsSpecialKey && keyDownEvent.KeyAsSpecialKey == SpecialKeys.ENTER))
			{
				Vector2 clientPos = (clickEvent == null) ? new Vector2(0,0) : clickEvent.Position;

				// Copying the delegate first lets the null check and the call see the same handler
				// list even if a subscriber is removed between them.
				EventHandler<ButtonEventArgs> evHandler = OnClick;
				if (evHandler != null)
				{
					evHandler(this, new ButtonEventArgs(clientPos));
				}

				return true;
			}
			else
			{
				MouseDownEvent mouseDownEvent = inputEvent as MouseDownEvent;
				if (mouseDownEvent != null && mouseDownEvent.Button == MouseButtons.LEFT && IsPositionInClientArea(mouseDownEvent.Position))
				{
					mIsDown = true;
				}

				MouseUpEvent mouseUpEvent = inputEvent as MouseUpEvent;
				if (mouseUpEvent != null && mouseUpEvent.Button == MouseButtons.LEFT)
				{
					// A release anywhere clears the pressed state, so dragging off the button and
					// letting go does not leave it drawn sunken.
					mIsDown =false;
				}

				return base.ProcessInput(inputEvent);
			}
		}

		public override void Update(float elapsedSeconds)
		{
			base.Update(elapsedSeconds);
		}

		public override void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font)
		{
			Vector2 tl = parentCoord + Position;
			Vector2 br = tl + Size;
			Vector2 tr = new Vector2(br.X, tl.Y);
			Vector2 bl = new Vector2(tl.X, br.Y);

			// Two triangles fill the box, with the top corners in one color and the bottom corners
			// in another, giving a vertical gradient.
			primitiveBatch.Begin(PrimitiveType.TriangleList);

			primitiveBatch.AddVertex(tl, Color.LightSteelBlue);
			primitiveBatch.AddVertex(tr, Color.LightSteelBlue);
			primitiveBatch.AddVertex(br, Color.Honeydew);

			primitiveBatch.AddVertex(tl, Color.LightSteelBlue);
			primitiveBatch.AddVertex(br, Color.Honeydew);
			primitiveBatch.AddVertex(bl, Color.Honeydew);

			primitiveBatch.End();

			primitiveBatch.Begin(PrimitiveType.LineList);

			// The raised bevel has light top and left edges and dark right and bottom edges; the
			// pressed branch swaps the shades.
			if (!mIsDown)
			{
				primitiveBatch.AddVertex(tl, Color.White);
				primitiveBatch.AddVertex(tr, Color.LightGray);

				primitiveBatch.AddVertex(tl, Color.White);
                primitiveBatch.AddVertex(bl, Color.LightGray);
    
                primitiveBatch.AddVertex(tr, Color.Gray);
                primitiveBatch.AddVertex(br, Color.Black);
    
                primitiveBatch.AddVertex(bl, Color.Gray);
                primitiveBatch.AddVertex(br, Color.Black);
			}
			else
			{
				primitiveBatch.AddVertex(tl, Color.Black);
				primitiveBatch.AddVertex(tr, Color.Gray);
				primitiveBatch.AddVertex(tl, Color.Black);
                primitiveBatch.AddVertex(bl, Color.Gray);
				primitiveBatch.AddVertex(tr, Color.LightGray);
                primitiveBatch.AddVertex(br, Color.White);
                primitiveBatch.AddVertex(bl, Color.LightGray);
                primitiveBatch.AddVertex(br, Color.White);
			}
			primitiveBatch.End();

			if (IsActive)
			{
				// The focus rectangle sits 4 pixels inside each edge in translucent black (alpha
				// 64); for example, a 100x30 button at (10,10) gets corners (14,14) and (106,36).
				tl.X += 4;
				bl.X += 4;
				tr.X -= 4;
				br.X -= 4;

                tl.Y += 4;
                tr.Y += 4;
                bl.Y -= 4;
                br.Y -= 4;


				if (mIsDown)
				{
					tl.X += 2;
					tl.Y += 2;
                    tr.X += 2;
                    tr.Y += 2;
                    bl.X += 2;
                    bl.Y += 2;
                    br.X += 2;
                    br.Y += 2;
				}

				Color clr = new Color(0, 0, 0, 64);

                primitiveBatch.Begin(PrimitiveType.LineList);
                primitiveBatch.AddVertex(tl, clr);
                primitiveBatch.AddVertex(tr, clr);

                primitiveBatch.AddVertex(tl, clr);
                primitiveBatch.AddVertex(bl, clr);

                primitiveBatch.AddVertex(tr, clr);
                primitiveBatch.AddVertex(br, clr);

                primitiveBatch.AddVertex(bl, clr);
                primitiveBatch.AddVertex(br, clr);
                primitiveBatch.End();
			}

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Vector2 labelSize = font.MeasureString(mLabel);
			// This centers the label: with parent (0,0), Position (20,10), Size (100,30) and a
			// 40x12 label, labelPos is (20+50-20, 10+15-6) = (50,19), and the int casts then snap
			// it to whole pixels.
			Vector2 labelPos = parentCoord+(Position+Size/2)-(labelSize/2);
			labelPos.X = (int)labelPos.X;
			labelPos.Y = (int)labelPos.Y;

			if (mIsDown)
			{
				labelPos.X += 2;
				labelPos.Y += 2;
			}
            spriteBatch.DrawString(font, mLabel, labelPos, Color.Black);
            spriteBatch.End();
		}
	}

}
