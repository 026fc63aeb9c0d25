using System;

using Microsoft.Xna.Framework;

namespace PlayWithYourPeas.UI.Widgets
{
	/// <summary>
	/// Handed to Button.OnClick: where the button was clicked, relative to it.
	/// </summary>
	public class ButtonEventArgs : EventArgs
	{
		private Vector2 mPosition;

		public Vector2 Position
		{
			get { return mPosition; }
		}

		public ButtonEventArgs(Vector2 position)
		{
			mPosition = position;
		}
	}
}
