/*
 * A widget whose Display is empty, so it draws nothing and inherits everything else from Widget.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas.UI.Widgets
{
	public class MenuItem : Widget
	{
		public override void Display(Vector2 parentCoord, SpriteBatch spriteBatch, PrimitiveBatch primBatch, SpriteFont font)
		{
			
		}
	}
}
