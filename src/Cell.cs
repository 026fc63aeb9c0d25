/*
 * Represents one grid cell that may hold a block asset, and builds that cell's collision surfaces
 * from its four neighbours. A static table gives each surface type two end points in cell-local
 * pixels, and the static constructor turns each pair into a unit direction and a normal once. Only
 * the asset's type is serialized, so PostLoad has to look the asset up again after loading.
 * Surfaces change only when UpdateConnections runs, which clears and refills the whole array from
 * the current neighbours.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace PlayWithYourPeas
{
    public class Cell
    {
        /// <summary>
        /// Slot order of the neighbour array passed to UpdateConnections; Count is the length that
        /// array must have.
        /// </summary>
        public enum Connections
        {
            TOP = 0,
            BOTTOM,
            LEFT,
            RIGHT,
            Count
        }

        /// <summary>
        /// Indexes both the offset table and mSurfaces, and Count sizes both arrays.
        /// </summary>
        public enum SurfaceType
        {
            REGULAR_TOP = 0,
            RAMP_L_TOP,
            RAMP_R_TOP,
            RAMP_TL_BOTTOM,
            RAMP_TR_BOTTOM,
            LEFT,
            RIGHT,
            BOTTOM,
            Count
        }

        /// <summary>
        /// Cell size in pixels; kHOffset moves every surface down by 10, so a top edge lies at y =
        /// 10 and a bottom edge at y = 60.
        /// </summary>
        public const int kWidth = 70;
        public const int kHeight = 50;
        const float kHOffset = 10.0f;

        /// <summary>
        /// Start and end point of each surface, and the order decides which side the normal is on.
        /// With Y growing downward, REGULAR_TOP runs from (70,10) to (0,10), which gives direction
        /// (-1,0) and normal (0,-1), facing up.
        /// </summary>
        static Vector2[,] kOffsets = new Vector2[(int)SurfaceType.Count, 2] {   { // (int)SurfaceType.REGULAR_TOP
                                                                                    new Vector2(kWidth, kHOffset), new Vector2(0, kHOffset) },
                                                                                { // (int)SurfaceType.RAMP_L_TOP
                                                                                    new Vector2(kWidth, kHOffset), new Vector2(0, kHeight + kHOffset) },
                                                                                { // (int)SurfaceType.RAMP_R_TOP
                                                                                    new Vector2(kWidth, kHeight + kHOffset), new Vector2(0, kHOffset) },
                                                                                { // (int)SurfaceType.RAMP_TL_BOTTOM
                                                                                    new Vector2(0, kHOffset), new Vector2(kWidth, kHeight + kHOffset) },
                                                                                { // (int)SurfaceType.RAMP_TR_BOTTOM
                                                                                    new Vector2(0, kHeight + kHOffset), new Vector2(kWidth, kHOffset) },
                                                                                { // (int)SurfaceType.LEFT
                                                                                    new Vector2(0, kHOffset), new Vector2(0, kHeight + kHOffset) },
                                                                                { // (int)SurfaceType.RIGHT
                                                                                    new Vector2(kWidth, kHeight + kHOffset), new Vector2(kWidth, kHOffset) },
                                                                                { // (int)SurfaceType.BOTTOM
                                                                                    new Vector2(0, kHeight + kHOffset), new Vector2(kWidth, kHeight + kHOffset) }
                                                                            };

        static Vector2[] kNormals = new Vector2[(int)SurfaceType.Count];
        static Vector2[] kDirections = new Vector2[(int)SurfaceType.Count];

        /// <summary>
        /// Rotating the direction as (-y, x) puts each normal on the outer side, e.g. LEFT
        /// (0,10)-&gt;(0,60) gives (-1,0) and RIGHT (70,60)-&gt;(70,10) gives (1,0). No pair has
        /// equal ends, so Normalize never gets a zero vector.
        /// </summary>
        static Cell()
        {
            for( int index = 0; index < (int)SurfaceType.Count; ++index )
            {
                Vector2 off1 = kOffsets[index, 0];
                Vector2 off2 = kOffsets[index, 1];

                Vector2 dir = off2 - off1;
                dir.Normalize();

                kNormals[index] = new Vector2(-dir.Y, dir.X);
                kDirections[index] = dir;
            }
        }

        private Vector2 mScreenPos;
        /// <summary>
        /// Restored from mAssetType by PostLoad after deserialization, and kept in step with it by
        /// the Asset setter.
        /// </summary>
        Asset mAsset;
        Asset.AType mAssetType = Asset.AType.Invalid;
        
        /// <summary>
        /// One slot per SurfaceType; a null slot means that side has no collision surface.
        /// </summary>
        Surface[] mSurfaces = new Surface[(int)SurfaceType.Count];

        /// <summary>
        /// Parameterless constructor needed by XML serialization.
        /// </summary>
        public Cell() { }

        /// <summary>
        /// Rebuilds the asset reference from the serialized type by indexing game.Assets with its
        /// numeric value; Invalid leaves the asset unset.
        /// </summary>
        public void PostLoad(PeasGame game)
        {
            if (mAssetType != Asset.AType.Invalid)
            {
                mAsset = game.Assets[(int)mAssetType];
            }
        }

        public Cell(Vector2 pos)
        {
            mScreenPos = pos;
        }

        public Vector2 ScreenPos
        {
            get { return mScreenPos; }
            set { mScreenPos = value; }
        }

        /// <summary>
        /// Setting the asset also records its type, or Invalid for null, so the type can be
        /// serialized in its place.
        /// </summary>
        [XmlIgnore]
        public Asset Asset {
            get { return mAsset; }
            set
            {
                mAsset = value;
                mAssetType = mAsset == null ? Asset.AType.Invalid : mAsset.mType;
            }
        }

        /// <summary>
        /// Setting only the type leaves the current asset reference as it was until PostLoad runs.
        /// </summary>
        public Asset.AType AssetType
        {
            get { return mAssetType; }
            set
            {
                mAssetType = value;
            }
        }

        [XmlIgnore]
        public Surface[] Surfaces
        {
            get { return mSurfaces; }
        }

        /// <summary>
        /// Rebuilds mSurfaces from the four neighbours, indexed by Connections. It returns false
        /// and leaves the surfaces untouched when the array has the wrong length. Otherwise it
        /// returns true, including for an empty cell, which ends up with no surfaces.
        /// </summary>
        public bool UpdateConnections(Cell[] cells)
        {
            if (cells.Length != (int)Connections.Count)
            {
                return false;
            }

            // clear any existing surfaces.
            for (int index = 0; index < mSurfaces.Length; ++index)
            {
                mSurfaces[index] = null;
            }

            if (this.Asset == null) { return true; }

            // Set when a ramp cell's sloped face is covered by a neighbour; it then forces both
            // side walls to be built, whatever the side neighbours are.
            bool bIgnoreSameHeightRampSurfaces = false;

            // A filled cell above removes the top face, except when an upside-down ramp (RAMP_TL
            // or RAMP_TR) sits on a floor ramp (RAMP_L or RAMP_R). E.g. RAMP_TL above RAMP_L makes
            // both inner clauses false, so the else branch still builds the RAMP_L_TOP slope.
            if (    cells[(int)Connections.TOP] != null && cells[(int)Connections.TOP].Asset != null && 
                    (   cells[(int)Connections.TOP].Asset.mType != Asset.AType.BLOCK_RAMP_TL || (this.Asset.mType != Asset.AType.BLOCK_RAMP_L && this.Asset.mType != Asset.AType.BLOCK_RAMP_R)) &&
                    (   cells[(int)Connections.TOP].Asset.mType != Asset.AType.BLOCK_RAMP_TR || (this.Asset.mType != Asset.AType.BLOCK_RAMP_L && this.Asset.mType != Asset.AType.BLOCK_RAMP_R)))
            {
                if (    this.Asset.mType == Asset.AType.BLOCK_RAMP_L ||
                        this.Asset.mType == Asset.AType.BLOCK_RAMP_R)
                {
                    bIgnoreSameHeightRampSurfaces = true;
                }

            } 
            else
            {
                // Open above: the top face follows the block's shape, a slope for floor ramps and
                // a flat edge for every other asset.
                if (this.Asset.mType == Asset.AType.BLOCK_RAMP_L)
                {
                    int index = (int)SurfaceType.RAMP_L_TOP;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
                else if (this.Asset.mType == Asset.AType.BLOCK_RAMP_R)
                {
                    int index = (int)SurfaceType.RAMP_R_TOP;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
                else
                {
                    int index = (int)SurfaceType.REGULAR_TOP;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
            }

            // Mirror of the top test: a filled cell below hides the underside, unless a floor ramp
            // sits under an upside-down ramp.
            if (    cells[(int)Connections.BOTTOM] != null && cells[(int)Connections.BOTTOM].Asset != null &&
                    (   cells[(int)Connections.BOTTOM].Asset.mType != Asset.AType.BLOCK_RAMP_L || (this.Asset.mType != Asset.AType.BLOCK_RAMP_TL && this.Asset.mType != Asset.AType.BLOCK_RAMP_TR)) &&
                    (   cells[(int)Connections.BOTTOM].Asset.mType != Asset.AType.BLOCK_RAMP_R || (this.Asset.mType != Asset.AType.BLOCK_RAMP_TL && this.Asset.mType != Asset.AType.BLOCK_RAMP_TR)))
            {
                if (this.Asset.mType == Asset.AType.BLOCK_RAMP_TL || this.Asset.mType == Asset.AType.BLOCK_RAMP_TR)
                {
                    bIgnoreSameHeightRampSurfaces = true;
                }
            }
            else
            {
                // Only upside-down ramps get an underside surface here; other blocks get none.
                if (this.Asset.mType == Asset.AType.BLOCK_RAMP_TL)
                {
                    int index = (int)SurfaceType.RAMP_TL_BOTTOM;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
                else if (this.Asset.mType == Asset.AType.BLOCK_RAMP_TR)
                {
                    int index = (int)SurfaceType.RAMP_TR_BOTTOM;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
            }

            // A left wall is considered when nothing solid lies to the left, when the left
            // neighbour is RAMP_R or RAMP_TR, or when the flag forces it.
            if( cells[(int)Connections.LEFT] == null || cells[(int)Connections.LEFT].Asset == null ||
                cells[(int)Connections.LEFT].Asset.mType == Asset.AType.BLOCK_RAMP_R ||
                cells[(int)Connections.LEFT].Asset.mType == Asset.AType.BLOCK_RAMP_TR ||
                bIgnoreSameHeightRampSurfaces)
            {
                // Ramps whose slope reaches the left edge (RAMP_L, RAMP_TL) skip the wall unless
                // the flag is set. E.g. a plain block with an empty left neighbour gets a wall,
                // but an uncovered RAMP_L in the same place does not.
                if( bIgnoreSameHeightRampSurfaces || (this.Asset.mType != Asset.AType.BLOCK_RAMP_L && this.Asset.mType != Asset.AType.BLOCK_RAMP_TL) )
                {
                    int index = (int)SurfaceType.LEFT;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
            }


            // Same rule mirrored: RAMP_L or RAMP_TL to the right leave the side open, and RAMP_R
            // or RAMP_TR here skip their own right wall unless the flag is set.
            if (cells[(int)Connections.RIGHT] == null || cells[(int)Connections.RIGHT].Asset == null ||
                cells[(int)Connections.RIGHT].Asset.mType == Asset.AType.BLOCK_RAMP_L ||
                cells[(int)Connections.RIGHT].Asset.mType == Asset.AType.BLOCK_RAMP_TL ||
                bIgnoreSameHeightRampSurfaces)
            {
                if (bIgnoreSameHeightRampSurfaces || (this.Asset.mType != Asset.AType.BLOCK_RAMP_R && this.Asset.mType != Asset.AType.BLOCK_RAMP_TR))
                {
                    int index = (int)SurfaceType.RIGHT;
                    mSurfaces[index] = new Surface(kOffsets[index, 0], kOffsets[index, 1], kNormals[index], kDirections[index], this);
                }
            }

            return true;
        }
    }

}
