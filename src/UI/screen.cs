/*
 * Holds a panel of widgets, tracks which one has keyboard focus and routes input to it. Focus is
 * stored in mActiveWidget as the list index plus one, and values at or below zero mean none.
 * ProcessInput first lets a left mouse down move focus to a focusable widget under the pointer,
 * then hands the event to the focused widget, then uses an unhandled Tab or Shift+Tab to cycle
 * focus with wrap-around.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PlayWithYourPeas.Input;

using PlayWithYourPeas.UI.Widgets;

using System.Xml;
using System.Xml.Serialization;

namespace PlayWithYourPeas.UI
{
	public class Screen
	{
		private List<Widget> mWidgets = new List<Widget>(8);
		/// <summary>
		/// Starts at -1; OnHide deactivates the focused widget but keeps this index.
		/// </summary>
		int mActiveWidget = -1;

		private string mName;
		private Vector2 mPosition;
		private Vector2 mSize;

		[XmlAttribute]
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>
		/// The listed types are the widget classes XmlSerializer can read into or write from this
		/// array.
		/// </summary>
		[XmlArrayItem(typeof(Button)),
		 XmlArrayItem(typeof(Menu)),
		 XmlArrayItem(typeof(MenuItem)),
		 XmlArrayItem(typeof(Textbox)),
		 XmlArrayItem(typeof(Label))]
		public Widget[] Widgets
		{
			get { return mWidgets.ToArray(); }
			// Deserialized widgets are inserted ahead of any already present instead of replacing
			// them, and the getter returns a new array each time.
			set { mWidgets.InsertRange(0, value); }
		}

		public Vector2 Position
		{
			get { return mPosition; }
			set { mPosition = value; }
		}

		public Vector2 Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public Screen()
			: base()
		{
		}

		public Screen(string name)
		{
			mName = name;
		}

		public void AddWidget(Widget w)
		{
			mWidgets.Add(w);
		}

		public Widget FindWidget(string name)
		{
			foreach (Widget widget in mWidgets)
			{
				// Names match ignoring case, the first match in list order wins, and null means
				// none.
				if (String.Compare(widget.Name, name, true) == 0)
				{
					return widget;
				}
			}

			return null;
		}

		public void OnShow()
		{
			for (int i = 0; i < mWidgets.Count; i++)
			{
				Widget widget = mWidgets[i];
				if (widget.CanAcceptFocus)
				{
					// Focuses the first widget that can accept focus; if none can, the previous
					// focus value is kept.
					mActiveWidget = i + 1;
					widget.OnActivate();
					break;
				}
			}
		}

		public void OnHide()
		{
			if (mActiveWidget > 0)
			{
				int widgetIndex = mActiveWidget - 1;
				Widget widget = mWidgets[widgetIndex];
				widget.OnDeactivate();
			}
		}

		public bool ProcessInput(Event inputEvent)
		{
			KeyPressEvent keyEvent = inputEvent as KeyPressEvent;
			MouseDownEvent clickEvent = inputEvent as MouseDownEvent;

			// check if we' ve clicked on a widget
			if (clickEvent != null)
			{
				if (IsPositionInClientArea(clickEvent.Position))
				{
					Widget hitWidget = GetWidgetAtClientPos(clickEvent.Position);

					if (hitWidget != null && clickEvent.Button == MouseButtons.LEFT && hitWidget.CanAcceptFocus)
					{
						//  deactivate current widget
						Widget currentWidget = (mActiveWidget > 0) ? mWidgets[mActiveWidget - 1] : null;

						// hitWidget came from mWidgets, so this scan always finds it; clicking the
						// widget that already has focus skips OnActivate.
						int index = 0;
						foreach (Widget widget in mWidgets)
						{
							if (widget == hitWidget)
							{
								if (widget == currentWidget)
								{
									break;
								}
								widget.OnActivate();
								break;
							}

							index++;
						}

						if (index != mWidgets.Count)
						{
							mActiveWidget = index + 1;

							// The old widget is deactivated only when focus actually moved, after
							// the new widget's OnActivate.
							if (currentWidget != null && mWidgets[index] != currentWidget)
							{
								currentWidget.OnDeactivate();
							}
						}
					}
				}
			}

			bool handled = false;

			// Focus changes run first, so the same mouse down reaches the newly focused widget,
			// passed through Transform with its position.
			if (mActiveWidget > 0)
			{
				int widgetIndex = mActiveWidget - 1;
				Event relativeEvent = inputEvent.Transform(mWidgets[widgetIndex].Position);
				handled = mWidgets[widgetIndex].ProcessInput(relativeEvent);
			}

			if (keyEvent != null && !handled && keyEvent.IsSpecialKey && keyEvent.KeyAsSpecialKey == SpecialKeys.TAB)
			{
				// For forward Tab, the search runs after the focused widget to the end, then wraps
				// from the start up to it: with focusable indices 1 and 3 and focus on 3, the
				// first loop ends at Count and the wrap finds 1.
				if (!keyEvent.IsSpecialKeyDown(SpecialKeys.LEFT_SHIFT) &&
					!keyEvent.IsSpecialKeyDown(SpecialKeys.RIGHT_SHIFT))
				{
					int startWidget = 0;
					// With no focus, currentWidget lies past the end, so no widget is skipped.
					int currentWidget = mWidgets.Count;
					if (mActiveWidget > 0)
					{
						startWidget = mActiveWidget;
						currentWidget = mActiveWidget - 1;
					}

					for (; startWidget < mWidgets.Count; startWidget++)
					{
						Widget widget = mWidgets[startWidget];
						if (widget.CanAcceptFocus)
						{
							break;
						}
					}

					if (startWidget == mWidgets.Count)
					{
						for (startWidget = 0; startWidget < currentWidget; startWidget++)
						{
							Widget widget = mWidgets[startWidget];
							if (widget.CanAcceptFocus)
							{
								break;
							}
						}
					}

					// When the current widget is the only focusable one, the wrap loop stops on it
					// and focus stays put.
					if (startWidget != mWidgets.Count && startWidget != currentWidget)
					{
						bool hasCurrent = (mActiveWidget > 0);
						mActiveWidget = startWidget + 1;
						mWidgets[startWidget].OnActivate();
						if (hasCurrent)
						{
							mWidgets[currentWidget].OnDeactivate();
						}
					}
				}
				else
				{
					// Shift+Tab mirrors the forward case: with focus on index 1 and focusable
					// indices 1 and 3, index 0 fails, so the wrap scans down from the end and
					// finds 3.
					int startWidget = 0;
					int currentWidget = -1;
					if (mActiveWidget > 0)
					{
						startWidget = mActiveWidget - 2;
						currentWidget = mActiveWidget - 1;
					}

					for (; startWidget >= 0; startWidget--)
					{
						Widget widget = mWidgets[startWidget];
						if (widget.CanAcceptFocus)
						{
							break;
						}
					}

					if (startWidget < 0)
					{
						for (startWidget = mWidgets.Count - 1; startWidget > currentWidget; startWidget--)
						{
							Widget widget = mWidgets[startWidget];
							if (widget.CanAcceptFocus)
							{
								break;
							}
						}
					}

					if (startWidget >= 0 && startWidget != currentWidget)
					{
						bool hasCurrent = (mActiveWidget > 0);
						mActiveWidget = startWidget + 1;
						mWidgets[startWidget].OnActivate();
						if (hasCurrent)
						{
							mWidgets[currentWidget].OnDeactivate();
						}
					}
				}

				// Tab is consumed even when focus did not move.
				handled = true;
			}

			return handled;
		}

		public bool Update(float elapsedSeconds)
		{
			foreach (Widget widget in mWidgets)
			{
				widget.Update(elapsedSeconds);
			}
			return false;
		}

		public void Display(SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font)
		{
			Vector2 tl = Position;
			Vector2 br = tl + Size;
			Vector2 tr = new Vector2(br.X, tl.Y);
			Vector2 bl = new Vector2(tl.X, br.Y);

			primitiveBatch.Begin(PrimitiveType.TriangleList);
			primitiveBatch.AddVertex(tl, Color.Honeydew);
			primitiveBatch.AddVertex(tr, Color.Honeydew);
			primitiveBatch.AddVertex(br, Color.CornflowerBlue);
			primitiveBatch.AddVertex(tl, Color.Honeydew);
			primitiveBatch.AddVertex(br, Color.CornflowerBlue);
			primitiveBatch.AddVertex(bl, Color.CornflowerBlue);
			primitiveBatch.End();

			primitiveBatch.Begin(PrimitiveType.LineList);
            primitiveBatch.AddVertex(tl, Color.White);
            primitiveBatch.AddVertex(tr, Color.LightGray);

            primitiveBatch.AddVertex(tl, Color.White);
            primitiveBatch.AddVertex(bl, Color.LightGray);

            primitiveBatch.AddVertex(tr, Color.Gray);
            primitiveBatch.AddVertex(br, Color.Black);

            primitiveBatch.AddVertex(bl, Color.Gray);
            primitiveBatch.AddVertex(br, Color.Black);
			primitiveBatch.End();

			foreach (Widget widget in mWidgets)
			{
				// Passing mPosition makes each widget's Position relative to the screen's top-left
				// corner.
				widget.Display(mPosition, spriteBatch, primitiveBatch, font);
			}
		}

		private bool IsPositionInClientArea(Vector2 screenPos)
		{
			// Expects a position already relative to the screen; the right and bottom edges are
			// excluded.
			if (screenPos.X >= 0 && screenPos.Y >= 0 &&
				screenPos.X < mSize.X && screenPos.Y < mSize.Y)
			{
				return true;
			}

			return false;
		}

		private Widget GetWidgetAtClientPos(Vector2 clientPos)
		{
			// Returns the first widget in list order whose rectangle contains the point, so
			// overlaps go to the earlier widget.
			foreach (Widget widget in mWidgets)
			{
				Vector2 widgetPos = clientPos - widget.Position;
				Vector2 widgetSize = widget.Size;
				if (widgetPos.X >= 0 && widgetPos.Y >= 0 &&
					widgetPos.X < widgetSize.X && widgetPos.Y < widgetSize.Y)
				{
					return widget;
				}
			}

			return null;
		}
	}
}
