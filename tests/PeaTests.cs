using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace PlayWithYourPeas.Tests
{
    /// <summary>
    /// Peas in the running game: falling, bouncing, walking, dying and scoring, and the surfaces
    /// they rest on.
    /// </summary>
    public class PeaTests
    {
        const float kFloorPeaY = 570 - 12;

        static TestGame Playing()
        {
            TestGame game = new TestGame();
            game.ChooseEpisode(3);
            return game;
        }

        /// <summary>
        /// Runs frames until the pea is in the state, or fails after the given number.
        /// </summary>
        static void RunUntil(TestGame game, Entity pea, State state, int frames = 600)
        {
            for (int i = 0; i < frames && pea.State != state; i++)
            {
                game.Frames(1);
            }
            Assert.Equal(state, pea.State);
        }

        /// <summary>
        /// Runs frames until a dropped pea has fallen and landed.
        /// </summary>
        static void Land(TestGame game, Entity pea)
        {
            game.Frames(1);
            RunUntil(game, pea, State.PATHFINDING);
        }

        [Fact]
        public void APeaFallsLandsAndWalksAlongTheFloor()
        {
            using (TestGame game = Playing())
            {
                Entity pea = game.Drop(3, 1);
                game.Frames(1);
                Assert.Equal(State.PROJECTILE, pea.State);
                RunUntil(game, pea, State.PATHFINDING);
                game.Frames(1);
                Assert.Equal(kFloorPeaY, pea.Position.Y, 1);

                float x = pea.Position.X;
                game.Frames(60);
                Assert.Equal(State.PATHFINDING, pea.State);
                Assert.True(pea.Position.X > x + 40);
                Assert.Equal(kFloorPeaY, pea.Position.Y, 1);
            }
        }

        [Fact]
        public void APeaTurnsBackAtAWallClimbsARampAndFallsOffAnEdge()
        {
            using (TestGame game = Playing())
            {
                // Walking right into a block's side, it turns back short of it.
                game.Build(0, 5, 0);
                Entity pea = game.Drop(3, 1);
                float maxX = 0;
                for (int i = 0; i < 240; i++)
                {
                    game.Frames(1);
                    maxX = Math.Max(maxX, pea.Position.X);
                }
                Assert.InRange(maxX, 400 - 14, 400 - 12);
                Assert.True(pea.Position.X < maxX - 40);
                Assert.Equal(State.PATHFINDING, pea.State);
            }

            using (TestGame game = Playing())
            {
                // Up a ramp onto a block's top, then off its far edge down to the floor.
                game.Build(2, 5, 0);
                game.Build(0, 6, 0);
                Entity pea = game.Drop(4, 1);
                Land(game, pea);
                float minY = float.MaxValue;
                for (int i = 0; i < 360; i++)
                {
                    game.Frames(1);
                    minY = Math.Min(minY, pea.Position.Y);
                }
                Assert.Equal(kFloorPeaY - 40, minY, 1);
                Assert.True(pea.Position.X > 540);
                Assert.Equal(kFloorPeaY, pea.Position.Y, 1);
                Assert.Equal(State.PATHFINDING, pea.State);
            }
        }

        [Theory]
        [InlineData(-1, 2, true)]
        [InlineData(-1, 3, false)]
        [InlineData(1, 5, true)]
        [InlineData(1, 6, false)]
        public void AFallOfMoreThanTwoCellsKillsAPeaOrFourOntoGel(int tool, int row, bool survives)
        {
            using (TestGame game = Playing())
            {
                for (int x = 0; x < 10 && tool >= 0; x++)
                {
                    game.Build(tool, x, 0);
                }
                Entity pea = game.Drop(3, row);
                RunUntil(game, pea, survives ? State.PATHFINDING : State.DEAD);
            }
        }

        [Fact]
        public void ADeadPeaRisesAsAGhostThenGoes()
        {
            using (TestGame game = Playing())
            {
                // Dropped beside the grid, it leaves the grid and dies at once.
                Entity pea = game.Drop(-1, 5);
                game.Frames(2);
                Assert.Equal(State.DEAD, pea.State);
                Assert.Equal(0, game.LivePeaCount);

                float y = pea.Position.Y;
                game.Frames(30);
                Assert.True(pea.Position.Y < y - 10);
                RunUntil(game, pea, State.DELETE);
                Assert.DoesNotContain(pea, game.Entities);
            }
        }

        [Fact]
        public void ASpringRelaunchesAPea()
        {
            using (TestGame game = Playing())
            {
                game.Build(6, 3, 0);
                Entity pea = game.Drop(3, 2);
                float y = pea.Position.Y;
                bool fellOntoTheSpring = false;
                for (int i = 0; i < 120 && pea.Position.Y > y - 60; i++)
                {
                    game.Frames(1);
                    fellOntoTheSpring |= pea.Position.Y > y + 60;
                }
                Assert.True(fellOntoTheSpring);
                Assert.True(pea.Position.Y <= y - 60);
                Assert.Equal(State.PROJECTILE, pea.State);
            }
        }

        [Fact]
        public void ALandingScoresItsFlightAndBouncesMakeAPeaCelebrate()
        {
            using (TestGame game = Playing())
            {
                Entity pea = game.Drop(3, 1);
                Land(game, pea);
                long first = game.Score;
                Assert.True(first > 0);

                // A longer flight scores more, and bounces on gel more still; each flight on its
                // own.
                game.Build(1, 6, 0);
                Entity bouncer = game.Drop(6, 3);
                RunUntil(game, bouncer, State.CELEBRATING);
                Assert.Equal(Entity.Emotion.HAPPY, bouncer.EmotionalState);
                Assert.True(game.Score - first > 2 * first);
                Assert.Equal(0, bouncer.TotalBounces);
                RunUntil(game, bouncer, State.PATHFINDING);
            }
        }

        [Fact]
        public void SurfaceDistancesMeasureToTheSegment()
        {
            Surface floor = new Surface(new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, -1), new Vector2(1, 0), null);
            Assert.Equal(3.0f, floor.Distance(new Vector2(5, -3)), 4);
            Assert.Equal(5.0f, floor.Distance(new Vector2(13, -4)), 4);

            // A path that crosses the segment, one that passes beside it, and one that stops
            // short of it.
            Assert.Equal(0.0f, floor.Distance(new Vector2(5, -3), new Vector2(6, 3)));
            Assert.Equal(2.0f, floor.Distance(new Vector2(-5, -2), new Vector2(15, -2)), 4);
            Assert.Equal(1.0f, floor.Distance(new Vector2(5, -9), new Vector2(5, -1)), 4);

            // A cell's surface is given local to the cell.
            Cell cell = new Cell(new Vector2(100, 200));
            Surface top = new Surface(new Vector2(70, 10), new Vector2(0, 10), new Vector2(0, -1), new Vector2(-1, 0), cell);
            Assert.Equal(new Vector2(170, 210), top.V0);
            Assert.Equal(new Vector2(100, 210), top.V1);
            Assert.Same(cell, top.Cell);
        }

        /// <summary>
        /// The surfaces that a cell of the given type builds among the neighbours (top, bottom,
        /// left, right; Invalid for none), as their SurfaceType names.
        /// </summary>
        static string Built(Asset.AType type, params Asset.AType[] neighbours)
        {
            Cell cell = new Cell(Vector2.Zero);
            cell.Asset = (type == Asset.AType.Invalid) ? null : new Asset(2, type);
            Cell[] cells = Array.ConvertAll(neighbours, t => t == Asset.AType.Invalid ? null : new Cell(Vector2.Zero) { Asset = new Asset(2, t) });
            Assert.True(cell.UpdateConnections(cells));
            string built = "";
            for (int i = 0; i < cell.Surfaces.Length; i++)
            {
                if (cell.Surfaces[i] != null)
                    built += (built.Length > 0 ? " " : "") + (Cell.SurfaceType)i;
            }
            return built;
        }

        [Fact]
        public void CellsBuildTheSurfacesThatCanBeReached()
        {
            const Asset.AType none = Asset.AType.Invalid;
            const Asset.AType block = Asset.AType.BLOCK_NORMAL;
            Assert.Equal("", Built(none, none, none, none, none));
            Assert.Equal("REGULAR_TOP LEFT RIGHT", Built(block, none, none, none, none));
            Assert.Equal("RIGHT", Built(Asset.AType.BLOCK_GEL, block, block, block, none));

            // A neighbour ramp that slopes away leaves the side open.
            Assert.Equal("REGULAR_TOP LEFT", Built(block, none, none, Asset.AType.BLOCK_RAMP_R, block));
            Assert.Equal("REGULAR_TOP RIGHT", Built(block, none, none, block, Asset.AType.BLOCK_RAMP_TL));

            // Ramps have no wall on their low or open side, unless they are closed off and so
            // stand as a full block.
            Assert.Equal("RAMP_L_TOP RIGHT", Built(Asset.AType.BLOCK_RAMP_L, none, none, none, none));
            Assert.Equal("RAMP_R_TOP LEFT", Built(Asset.AType.BLOCK_RAMP_R, Asset.AType.BLOCK_RAMP_TR, none, none, none));
            Assert.Equal("LEFT RIGHT", Built(Asset.AType.BLOCK_RAMP_L, block, none, block, block));
            Assert.Equal("REGULAR_TOP RAMP_TL_BOTTOM RIGHT", Built(Asset.AType.BLOCK_RAMP_TL, none, none, none, none));
            Assert.Equal("REGULAR_TOP RAMP_TR_BOTTOM LEFT", Built(Asset.AType.BLOCK_RAMP_TR, none, Asset.AType.BLOCK_RAMP_L, none, none));
            Assert.Equal("REGULAR_TOP LEFT RIGHT", Built(Asset.AType.BLOCK_RAMP_TL, none, block, none, none));

            // Anything but one neighbour a side is refused, and the surfaces stay.
            Cell cell = new Cell(Vector2.Zero) { Asset = new Asset(2, block) };
            cell.UpdateConnections(new Cell[4]);
            Assert.False(cell.UpdateConnections(new Cell[3]));
            Assert.NotNull(cell.Surfaces[(int)Cell.SurfaceType.REGULAR_TOP]);
        }
    }
}
