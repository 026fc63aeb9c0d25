using System;
using Microsoft.Xna.Framework;

namespace PlayWithYourPeas
{
    /// <summary>
    /// A line segment that peas collide with and walk on: a side of a cell's block, or one of the
    /// grid's boundaries. The normal points to the side a pea can touch it from.
    /// </summary>
    public class Surface
    {
        #region Class Variables

        private Vector2 mV0;
        private Vector2 mV1;
        private Vector2 mNormal;
        private Vector2 mDirection;
        private Cell mCell;

        #endregion
        #region Properties

        /// <summary>
        /// The endpoints in screen pixels.
        /// </summary>
        public Vector2 V0
        {
            get { return mV0; }
        }
        public Vector2 V1
        {
            get { return mV1; }
        }
        public Vector2 Normal
        {
            get { return mNormal; }
        }
        public Vector2 Direction
        {
            get { return mDirection; }
        }
        /// <summary>
        /// The cell the surface belongs to, or null for a grid boundary.
        /// </summary>
        public Cell Cell
        {
            get { return mCell; }
        }

        #endregion
        #region Ctors

        /// <summary>
        /// A cell's surface is given in coordinates local to the cell, and a boundary's in screen
        /// pixels.
        /// </summary>
        public Surface(Vector2 v0, Vector2 v1, Vector2 normal, Vector2 direction, Cell cell)
        {
            Vector2 origin = (cell == null) ? Vector2.Zero : cell.ScreenPos;
            mV0 = origin + v0;
            mV1 = origin + v1;
            mNormal = normal;
            mDirection = direction;
            mCell = cell;
        }

        #endregion
        #region Methods

        /// <summary>
        /// The distance from the point to the nearest point of the segment.
        /// </summary>
        public float Distance(Vector2 point)
        {
            return DistanceToSegment(point, mV0, mV1);
        }

        /// <summary>
        /// The least distance between the path p0-p1 and the segment; 0 where they cross.
        /// </summary>
        public float Distance(Vector2 p0, Vector2 p1)
        {
            float d0 = Cross(mV1 - mV0, p0 - mV0);
            float d1 = Cross(mV1 - mV0, p1 - mV0);
            float d2 = Cross(p1 - p0, mV0 - p0);
            float d3 = Cross(p1 - p0, mV1 - p0);
            if (((d0 > 0 && d1 < 0) || (d0 < 0 && d1 > 0)) &&
                ((d2 > 0 && d3 < 0) || (d2 < 0 && d3 > 0)))
            {
                return 0.0f;
            }

            return Math.Min(Math.Min(DistanceToSegment(p0, mV0, mV1), DistanceToSegment(p1, mV0, mV1)),
                            Math.Min(DistanceToSegment(mV0, p0, p1), DistanceToSegment(mV1, p0, p1)));
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        private static float DistanceToSegment(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.LengthSquared();
            float t = (lengthSquared == 0) ? 0 : MathHelper.Clamp(Vector2.Dot(point - a, ab) / lengthSquared, 0, 1);
            return Vector2.Distance(point, a + ab * t);
        }

        #endregion
    }
}
