/*
 * Moves an entity through the air one Think call at a time and decides whether it dies, lands or
 * keeps flying. Tuning values are read from the game's "projectile" settings when the first
 * projectile is built, and all instances share them. Each Think damps the velocity and adds
 * gravity, then sweeps the step against nearby cell surfaces with up to four extra reflected
 * passes. After that it checks the grid bounds, the fall height measured from the last apex and
 * the landing speed. A landing gives the entity a new Pathfinder and returns PATHFINDING or
 * CELEBRATING.
 */
using System;
using Microsoft.Xna.Framework;

namespace PlayWithYourPeas
{
    public class Projectile : StateBase
    {
        /// <summary>
        /// Set by the first InitSettings call; after that the static values are not read again.
        /// </summary>
        static bool s_bInitialized = false;
        static float kFriction;
        static float kElasticity;
        static Vector2 kGravity = new Vector2(0, 4.0f);

        /// <summary>
        /// The bounce and walk thresholds are compared against squared lengths, so their settings
        /// hold squared speeds.
        /// </summary>
        static float kMinVelocityToBounce;
        static float kMaxVelocityToWalk;
        static float kSpringVelocity;

        /// <summary>
        /// Height reference for fall deaths, moved to each apex of the flight, where vertical
        /// velocity turns from non-positive to positive.
        /// </summary>
        Vector2 mStartPos;
        Vector2 mVelocity;

        public Projectile(PeasGame game, Entity entity, Vector2 velocity)
            : base(game, entity)
        {
            InitSettings(game);

            mStartPos = entity.Position;
            mVelocity = velocity;
        }

        static void InitSettings(PeasGame game)
        {
            if (s_bInitialized)
                return;

            kFriction = game.GetSetting("projectile", "friction").GetValueAsFloat();
            kElasticity = game.GetSetting("projectile", "elasticity").GetValueAsFloat();
            // Y is the only value used for gravity
            kGravity.Y = game.GetSetting("projectile", "gravity").GetValueAsFloat();
            kMinVelocityToBounce = game.GetSetting("projectile", "min_velocity_to_bounce").GetValueAsFloat();
            kMaxVelocityToWalk = game.GetSetting("projectile", "max_velocity_to_walk").GetValueAsFloat();
            kSpringVelocity = game.GetSetting("projectile", "spring_velocity").GetValueAsFloat();

            s_bInitialized = true;
        }

        public override State Think(float elapsedSeconds)
        {
            Vector2 prevVelocity = mVelocity;
            // Linear damping per second: with friction 0.9 and 0.5 s elapsed the factor is 1 -
            // 0.1*0.5 = 0.95.
            Vector2 velocity = mVelocity * (1.0f-(1.0f-kFriction)* elapsedSeconds);
            velocity += kGravity * elapsedSeconds;
            // Upward or level motion turning downward marks the apex, so the fall is measured from
            // here.
            if(prevVelocity.Y <= 0 && velocity.Y > 0)
            {
                mStartPos = mEntity.Position;
            }

            Vector2 position = mEntity.Position;
            int i, j;
            mGame.GetGridLocation(position, out i, out j);
            Surface[] allSurfaces;
            // Candidates come from GatherSurfaces for the pea's current grid cell only.
            mGame.GatherSurfaces(i, j, out allSurfaces);

            int numBounces = 0;
            bool bIsVertical = false;
            bool bIsSpring = false;
            bool bIsBouncy = false;
            bool bBounced = false;

            // The whole velocity is used as this step's displacement, without scaling by
            // elapsedSeconds.
            Vector2 deltaMovement = velocity;

            do 
            {
                bBounced = false;

                float closestIntersection = float.MaxValue;
                float closestIntersectionDist = float.MaxValue;
                Surface intersectedSurface = null;
                Vector2 endPath = position + deltaMovement;
                foreach (Surface surface in allSurfaces)
                {
                    // Surfaces facing along or across the motion are skipped. A zero step fails
                    // this test for every surface, so the division by its length below never sees
                    // zero.
                    if(Vector2.Dot(surface.Normal, deltaMovement) < 0)
                    {
                        float distance = surface.Distance(position);
                        float distanceOnSegment = surface.Distance(position, endPath);
                        // A hit counts only if the swept path comes within the pea's radius, the
                        // pea does not start inside that radius, and the path gets no farther away
                        // than its start; the nearest such path distance wins.
                        if (distanceOnSegment <= mGame.PeaRadius &&
                            distanceOnSegment >= 0 &&
                            distanceOnSegment <= distance &&
                            distance >= mGame.PeaRadius &&
                            distanceOnSegment < closestIntersectionDist)
                        {
                            // it is going to hit.
                            closestIntersection = distance - mGame.PeaRadius;
                            intersectedSurface = surface;
                            closestIntersectionDist = distanceOnSegment;
                        }
                    }
                }
                // Without a hit the full step is applied.
                Vector2 intendedDelta = deltaMovement;

                if (intersectedSurface != null)
                {
                    // Upward-facing surfaces (normal Y of -1 on tops, about -0.81 on floor ramps)
                    // count as ground; side walls with normal Y 0 do not.
                    if (intersectedSurface.Normal.Y <= -0.1)
                    {
                        bIsVertical = true;
                    }

                    Cell cell = intersectedSurface.Cell;
                    if (cell != null && cell.Asset != null)
                    {
                        Entity.BounceType bounceType = Entity.BounceType.REGULAR;
                        if( cell.Asset.mType == Asset.AType.SPRING )
                        {
                            bIsSpring = true;
                            bIsBouncy = true;
                            bounceType = Entity.BounceType.SPRING;
                        }
                        else if (cell.Asset.mType == Asset.AType.BLOCK_GEL)
                        {
                            bIsBouncy = true;
                            bounceType = Entity.BounceType.GEL;
                        }

                        mEntity.RecordBounce(bounceType);
                    }

                    // where will we be after bouncing off the surface?
                    float length = deltaMovement.Length();
                    // Cuts the step off where the pea's edge meets the surface: a step of length
                    // 20 with a gap of 5 takes a quarter of the step.
                    intendedDelta = deltaMovement * (closestIntersection / length);
                    // Movement left past the contact point. Below the squared bounce threshold it
                    // is dropped, so the pea stops at contact and its velocity is not reflected.
                    Vector2 preBounce = deltaMovement - intendedDelta;

                    // did we have any left over movement.  If so we need to keep applying it.
                    if (preBounce.LengthSquared() >= kMinVelocityToBounce)
                    {
                        Vector2 newVel;
                        Vector2 normal = intersectedSurface.Normal;

                        Vector2.Reflect(ref preBounce, ref normal, out newVel);
                        newVel *= kElasticity;

                        // If the reflection turns the motion downward, the contact point becomes
                        // the new fall origin.
                        if( preBounce.Y <= 0 && newVel.Y > 0 )
                        {
                            mStartPos = position + intendedDelta;
                        }

                        preBounce = newVel;
                        
                        // the velocity bounces, but we need to account for the difference in path outside of this function, 
                        // so we are working with the actual deltaMovement instead of preBounce
                        Vector2 deltaMovedDueToBounce;
                        Vector2.Reflect(ref velocity, ref normal, out deltaMovedDueToBounce);
                        velocity = deltaMovedDueToBounce * kElasticity;

                        // After four bounces the loop stops, so any reflected movement left over
                        // is not applied this frame, though the velocity stays reflected.
                        deltaMovement = preBounce;

                        // don't count blocks we just bounced off of
                        if (numBounces < 4)
                        {
                            bBounced = true;
                            numBounces++;
                        }
                    }
                }

                position = position + intendedDelta;
            } while (bBounced);

            int cellX,cellY;
            // Leaving the grid sideways or above row 0 kills the pea. Going below the last row
            // does not, but that part of the path is not recorded.
            mGame.GetGridLocation(position, out cellX, out cellY);

            // death collsions
            if (cellX < 0 || cellX >= PeasGame.kGameGridCellsW || cellY < 0)
            {
                return State.DEAD;
            }

            if (cellY < PeasGame.kGameGridCellsH)
            {
                mEntity.RecordPath(cellX, cellY);
            }
            mEntity.Position = position;
            mEntity.EmotionalState = velocity.Y <= 0 ? Entity.Emotion.HAPPY : Entity.Emotion.NERVOUS;

            if (bIsVertical)
            {
                // Fall height in whole cells, rounded to the nearest: 130 pixels below the apex
                // gives floor(2.6 + 0.5) = 3. That kills a pea that hit no spring or gel (limit
                // 2), while springs and gel allow up to 4.
                int numCells = (int) Math.Floor( (position.Y-mStartPos.Y)/Cell.kHeight + 0.5f );
                if ((!bIsBouncy && numCells > 2) ||
                    (bIsBouncy && numCells > 4))
                {
                    return State.DEAD;
                }

                // A slow landing on anything but a spring ends the flight. The bounce total is
                // read before ScorePea, and a pea with more than one bounce celebrates before it
                // moves on.
                if (bIsSpring == false && velocity.LengthSquared() <= kMaxVelocityToWalk)
                {
                    int totalBounces = mEntity.TotalBounces;
                    mGame.ScorePea(mEntity);
                    
                    // Zero horizontal velocity counts as moving right.
                    int direction = velocity.X >= 0 ? 1 : -1;
                    mEntity.PathfinderState = new Pathfinder(mGame, mEntity, direction);

                    if (totalBounces > 1)
                    {
                        mEntity.CelebrationState = new Celebration(mGame, mEntity);
                        return State.CELEBRATING;
                    }
                    return State.PATHFINDING;

                }
                else if (bIsSpring)
                {
                    // special case for the spring, since it makes the entity fly really high in the air
                    velocity.Y = kSpringVelocity;
                }
            }

            // The velocity is only stored while the entity stays a projectile.
            mVelocity = velocity;
            return State.PROJECTILE;
        }
    }
}
