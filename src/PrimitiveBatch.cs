using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas
{
    /// <summary>
    /// Collects coloured vertices in screen pixels between Begin and End, and draws them as the
    /// line or triangle list given to Begin. Ending an empty batch draws nothing.
    /// </summary>
    public class PrimitiveBatch
    {
        #region Class Variables

        private GraphicsDevice mDevice;
        private BasicEffect mEffect;
        private PrimitiveType mPrimitiveType;
        private List<VertexPositionColor> mVertices = new List<VertexPositionColor>();

        #endregion
        #region Ctors

        public PrimitiveBatch(GraphicsDevice device)
        {
            mDevice = device;
            mEffect = new BasicEffect(device);
            mEffect.VertexColorEnabled = true;
        }

        #endregion
        #region Methods

        public void Begin(PrimitiveType primitiveType)
        {
            mPrimitiveType = primitiveType;
            mVertices.Clear();
        }

        public void AddVertex(Vector2 position, Color colour)
        {
            mVertices.Add(new VertexPositionColor(new Vector3(position, 0), colour));
        }

        public void End()
        {
            int primitiveCount = (mPrimitiveType == PrimitiveType.LineList) ? mVertices.Count / 2 : mVertices.Count / 3;
            if (primitiveCount == 0)
            {
                return;
            }

            // Maps screen pixels to clip space, with y growing downwards as in SpriteBatch.
            Viewport viewport = mDevice.Viewport;
            mEffect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            mDevice.BlendState = BlendState.AlphaBlend;
            mDevice.DepthStencilState = DepthStencilState.None;
            mDevice.RasterizerState = RasterizerState.CullNone;

            mEffect.CurrentTechnique.Passes[0].Apply();
            mDevice.DrawUserPrimitives(mPrimitiveType, mVertices.ToArray(), 0, primitiveCount);
        }

        #endregion
    }
}
