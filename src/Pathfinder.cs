using System;
using Microsoft.Xna.Framework;

namespace PlayWithYourPeas
{
    /// <summary>
    /// Walking for an entity: it follows the surface under it in its direction, turns back at a
    /// wall or the grid's side, and when nothing holds it up hands over to a Projectile.
    /// </summary>
    public class Pathfinder : StateBase
    {
        /// <summary>
        /// Tuning values are static and loaded once from settings, as Projectile's are.
        /// </summary>
        static bool s_bInitialized = false;
        /// <summary>
        /// Pixels per second along the surface.
        /// </summary>
        static float kWalkSpeed;
        /// <summary>
        /// How much further than PeaRadius a surface may lie and still hold the pea up, since a
        /// landing can leave the pea a little above it.
        /// </summary>
        static float kGroundTolerance;

        /// <summary>
        /// +1 walks right, -1 walks left.
        /// </summary>
        int mDirection;

        public Pathfinder(PeasGame game, Entity entity, int direction)
            : base(game, entity)
        {
            InitSettings(game);

            mDirection = direction;
        }

        static void InitSettings(PeasGame game)
        {
            if (s_bInitialized)
                return;

            kWalkSpeed = game.GetSetting("pathfinder", "walk_speed").GetValueAsFloat();
            kGroundTolerance = game.GetSetting("pathfinder", "ground_tolerance").GetValueAsFloat();

            s_bInitialized = true;
        }

        public override State Think(float elapsedSeconds)
        {
            mEntity.EmotionalState = Entity.Emotion.NORMAL;

            Vector2 position = mEntity.Position;
            int i, j;
            mGame.GetGridLocation(position, out i, out j);
            Surface[] allSurfaces;
            mGame.GatherSurfaces(i, j, out allSurfaces);

            // The ground is the nearest upward-facing surface that the pea stands in front of,
            // within reach.
            Surface ground = null;
            float groundDistance = mGame.PeaRadius + kGroundTolerance;
            foreach (Surface surface in allSurfaces)
            {
                float distance = surface.Distance(position);
                if (surface.Normal.Y <= -0.1 &&
                    Vector2.Dot(position - surface.V0, surface.Normal) > 0 &&
                    distance <= groundDistance)
                {
                    ground = surface;
                    groundDistance = distance;
                }
            }

            float stepLength = kWalkSpeed * elapsedSeconds;
            if (ground == null)
            {
                mEntity.ProjectileState = new Projectile(mGame, mEntity, new Vector2(mDirection * stepLength, 0));
                return State.PROJECTILE;
            }

            // Walk along the ground the way the pea faces, then keep it PeaRadius above the
            // ground's line.
            Vector2 along = ground.Direction * Math.Sign(ground.Direction.X * mDirection);
            Vector2 newPosition = position + along * stepLength;
            newPosition -= ground.Normal * (Vector2.Dot(newPosition - ground.V0, ground.Normal) - mGame.PeaRadius);

            // A surface that doesn't face up and that the pea walks into is a wall: turn back.
            foreach (Surface surface in allSurfaces)
            {
                if (surface.Normal.Y > -0.1 &&
                    Vector2.Dot(surface.Normal, along) < 0 &&
                    surface.Distance(newPosition) < mGame.PeaRadius)
                {
                    mDirection = -mDirection;
                    return State.PATHFINDING;
                }
            }

            mEntity.Position = newPosition;
            return State.PATHFINDING;
        }
    }
}
