/*
 * Stand-in for XNA 3.1's SpriteBlendMode and SpriteBatch.Begin(SpriteBlendMode), which MonoGame
 * lacks: the blend mode is handed on to MonoGame's BlendState, None drawing opaque.
 */
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend
    }

    public static class SpriteBlendModeExtensions
    {
        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, blendMode == SpriteBlendMode.None ? BlendState.Opaque : BlendState.AlphaBlend);
        }
    }
}
