using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas
{
    /// <summary>
    /// A kind of thing drawn in the game, with its textures by slot: slot 0 is the shadow and the
    /// slots after it the body.
    /// </summary>
    public class Asset
    {
        #region Types

        /// <summary>
        /// PEA must stay last, since PeasGame sizes its asset array by it.
        /// </summary>
        public enum AType
        {
            BLOCK_NORMAL = 0,
            BLOCK_GEL,
            BLOCK_RAMP_L,
            BLOCK_RAMP_R,
            BLOCK_RAMP_TL,
            BLOCK_RAMP_TR,
            SPRING,
            FLAG_GOOD,
            FLAG_BAD,
            PEA,
            Count,
            Invalid = Count
        }

        /// <summary>
        /// One texture and where it is drawn, relative to the position of what it belongs to.
        /// </summary>
        public class Texture
        {
            public Texture2D texture;
            public Vector2 offset;

            public Texture(Texture2D texture)
                : this(texture, Vector2.Zero)
            {
            }
            public Texture(Texture2D texture, Vector2 offset)
            {
                this.texture = texture;
                this.offset = offset;
            }
        }

        #endregion
        #region Class Variables

        public AType mType;
        public Texture[] mTextures;

        #endregion
        #region Ctors

        public Asset(int textureCount, AType type)
        {
            mTextures = new Texture[textureCount];
            mType = type;
        }

        #endregion
    }
}
