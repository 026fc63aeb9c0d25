using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas.UI.Widgets
{
	public class Menu : Widget
	{
		/// <summary>
		/// Draws nothing itself, as MenuItem.
		/// </summary>
		public override void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primBatch, SpriteFont font)
		{
		}
	}
}
