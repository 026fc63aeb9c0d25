using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayWithYourPeas
{
    /// <summary>
    /// A pea. Each Think runs the state object of its current State, which hands back the State it
    /// goes on in. Between a take-off and a landing it records the flight, which Score turns into
    /// points.
    /// </summary>
    public class Entity
    {
        #region Types

        /// <summary>
        /// The order matches the pea's body texture slots 1 to 3.
        /// </summary>
        public enum Emotion
        {
            NORMAL = 0,
            HAPPY,
            NERVOUS
        }
        public enum BounceType
        {
            REGULAR = 0,
            GEL,
            SPRING
        }

        #endregion
        #region Constants

        /// <summary>
        /// Points for each grid cell a flight passes through; each bounce adds the cells' worth
        /// again, by its weight in kBounceWeights (indexed by BounceType).
        /// </summary>
        const long kPointsPerCell = 10;
        static readonly int[] kBounceWeights = new int[] { 1, 2, 3 };
        const int kGhostTextureSlot = 4;
        /// <summary>
        /// How long a dead pea shows as a ghost, and how fast it rises, in pixels per second.
        /// </summary>
        const float kGhostTime = 1.5f;
        const float kGhostRiseSpeed = 40.0f;

        #endregion
        #region Class Variables

        private Asset mAsset;
        private Vector2 mPosition;
        private State mState;
        private Emotion mEmotionalState = Emotion.NORMAL;
        private float mGhostTime;

        private StateBase mPathfinderState;
        private StateBase mProjectileState;
        private StateBase mCelebrationState;

        private int mTotalBounces;
        private int mWeightedBounces;
        private HashSet<Point> mPath = new HashSet<Point>();

        #endregion
        #region Properties

        public Vector2 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }
        public State State
        {
            get { return mState; }
        }
        public Emotion EmotionalState
        {
            get { return mEmotionalState; }
            set { mEmotionalState = value; }
        }
        public StateBase PathfinderState
        {
            get { return mPathfinderState; }
            set { mPathfinderState = value; }
        }
        public StateBase ProjectileState
        {
            get { return mProjectileState; }
            set { mProjectileState = value; }
        }
        public StateBase CelebrationState
        {
            get { return mCelebrationState; }
            set { mCelebrationState = value; }
        }
        public int TotalBounces
        {
            get { return mTotalBounces; }
        }
        /// <summary>
        /// The points of the flight that just landed. Reading it starts the record of the next
        /// flight, so each flight is scored on its own.
        /// </summary>
        public long Score
        {
            get
            {
                long score = kPointsPerCell * mPath.Count * (1 + mWeightedBounces);
                mTotalBounces = 0;
                mWeightedBounces = 0;
                mPath.Clear();
                return score;
            }
        }

        #endregion
        #region Ctors

        /// <summary>
        /// A new pea starts out walking to the right; with nothing under it, it falls at once.
        /// </summary>
        public Entity(PeasGame game, Asset asset, Vector2 position, State state)
        {
            mAsset = asset;
            mPosition = position;
            mState = state;
            mPathfinderState = new Pathfinder(game, this, 1);
        }

        #endregion
        #region Methods

        public State Think(PeasGame game, float elapsedSeconds)
        {
            switch (mState)
            {
                case State.PATHFINDING:
                    mState = mPathfinderState.Think(elapsedSeconds);
                    break;
                case State.PROJECTILE:
                    mState = mProjectileState.Think(elapsedSeconds);
                    break;
                case State.CELEBRATING:
                    mState = mCelebrationState.Think(elapsedSeconds);
                    break;
                case State.DEAD:
                    // The ghost rises for a while, then the pea is deleted.
                    mPosition.Y -= kGhostRiseSpeed * elapsedSeconds;
                    mGhostTime += elapsedSeconds;
                    if (mGhostTime >= kGhostTime)
                    {
                        mState = State.DELETE;
                    }
                    break;
            }
            return mState;
        }

        public void RecordBounce(BounceType bounceType)
        {
            mTotalBounces++;
            mWeightedBounces += kBounceWeights[(int)bounceType];
        }

        public void RecordPath(int x, int y)
        {
            mPath.Add(new Point(x, y));
        }

        /// <summary>
        /// Layer 0 draws the shadow and layer 1 the body by emotion, or the ghost. Each texture is
        /// centred on the position plus its offset.
        /// </summary>
        public void Display(SpriteBatch spriteBatch, int layer)
        {
            Asset.Texture texture;
            if (layer == 0)
            {
                texture = mAsset.mTextures[0];
            }
            else
            {
                texture = mAsset.mTextures[(mState == State.DEAD) ? kGhostTextureSlot : 1 + (int)mEmotionalState];
            }

            Vector2 origin = new Vector2(texture.texture.Width, texture.texture.Height) / 2.0f;
            spriteBatch.Draw(texture.texture, mPosition + texture.offset, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
        }

        #endregion
    }
}
