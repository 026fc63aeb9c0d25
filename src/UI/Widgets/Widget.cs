using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Serialization;

namespace PlayWithYourPeas.UI.Widgets
{
	/// <summary>
	/// The base of everything a screen holds. Position is relative to the screen; Button and
	/// Textbox take the focus, other widgets don't.
	/// </summary>
	public abstract class Widget
	{
		private string mName;
		private Vector2 mPosition;
		private Vector2 mSize;
		private bool mIsActive = false;

		[XmlAttribute]
		public string Name
		{
			get { return mName; }
			set { mName = value; }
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

		public bool CanAcceptFocus
		{
			get { return this is Button || this is Textbox; }
		}

		public bool IsActive
		{
			get { return mIsActive; }
		}

		public Widget()
		{
		}

		public Widget(string name)
		{
			mName = name;
		}

		public virtual void OnActivate()
		{
			mIsActive = true;
		}

		public virtual void OnDeactivate()
		{
			mIsActive = false;
		}

		/// <summary>
		/// Returns true when the widget has handled the event.
		/// </summary>
		public virtual bool ProcessInput(Input.Event inputEvent)
		{
			return false;
		}

		public virtual void Update(float elapsedSeconds)
		{
		}

		public abstract void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font);

		/// <summary>
		/// Tells whether a point relative to the widget lies inside it.
		/// </summary>
		protected bool IsPositionInClientArea(Vector2 clientPos)
		{
			return clientPos.X >= 0 && clientPos.Y >= 0 &&
				clientPos.X < mSize.X && clientPos.Y < mSize.Y;
		}
	}
}
