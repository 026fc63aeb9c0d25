/*
 * Drives the whole game through a TestGame wrapper, feeding it clicks, keys and frames, and checks
 * what follows: the viewport and settings, which screen is shown, the level name and clock, the
 * grid cells and their surfaces, the peas spawned, and the save file. Each test builds its own
 * game in a using block, so the game is disposed when the test ends. The last test instead starts
 * the built game as a separate process. It closes that game's window through the Xlib bindings
 * declared at the bottom of the class, finding the window by the process id stored on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlayWithYourPeas.Input;
using PlayWithYourPeas.UI.Widgets;
using Xunit;

namespace PlayWithYourPeas.Tests
{
    /// <summary>
    /// The jobs of the running game: start, choosing an episode, tools, building, dropping peas,
    /// saving and loading the layout, and quitting.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// The start screen shows before any episode is chosen, and an unknown settings section
        /// gives null rather than throwing. Index 4 is read, so the pea texture set has at least
        /// five entries.
        /// </summary>
        [Fact]
        public void StartsWithContentSettingsAndTheStartScreen()
        {
            using (TestGame game = new TestGame())
            {
                Assert.Equal(800, game.GraphicsDevice.Viewport.Width);
                Assert.Equal(600, game.GraphicsDevice.Viewport.Height);
                Assert.Equal(12.0f, game.GetSetting("gameplay", "pea_radius").GetValueAsFloat());
                Assert.Null(game.GetSetting("nothing", "pea_radius"));
                Assert.NotNull(game.Assets[(int)Asset.AType.PEA].mTextures[4].texture);
                Assert.True(game.UIManager.IsShown("scnStartGame"));
                UI.Screen start = game.UIManager.FindScreen("scnStartGame");
                Assert.Equal("Pea Academy", ((Button)start.FindWidget("btnEpisode1")).Label);
                Assert.Equal("Spring Fever", ((Button)start.FindWidget("btnEpisode3")).Label);

                // The clock waits for the start screen.
                game.Frames(60);
                // Sixty frames on the start screen leave the time untouched, where the next test
                // sees 61 frames in a mission take one second off.
                Assert.Equal(game.TimeLimit, game.SecondsRemaining);
            }
        }

        [Fact]
        public void ChoosingAnEpisodeStartsItsFirstMission()
        {
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(2);
                Assert.False(game.UIManager.IsShown("scnStartGame"));
                Assert.Equal("Bouncy Castle: Mission 01", game.LevelName);
                // After 61 frames in the mission, one second has gone from TimeLimit, so the clock
                // runs only once the start screen is left.
                game.Frames(61);
                Assert.Equal(game.TimeLimit - 1, game.SecondsRemaining);
            }

            using (TestGame game = new TestGame())
            {
                // Tab moves on from the first episode button, Enter presses the one in focus.
                game.Key((byte)SpecialKeys.TAB);
                // Focus starts on btnEpisode1, so two tabs reach btnEpisode3, whose label the
                // first test checks as Spring Fever, and Enter loads its first mission.
                game.Key((byte)SpecialKeys.TAB);
                game.Key((byte)SpecialKeys.ENTER);
                Assert.False(game.UIManager.IsShown("scnStartGame"));
                Assert.Equal("Spring Fever: Mission 01", game.LevelName);
            }
        }

        [Fact]
        public void ToolsBuildTheirBlocksAndDeleteEmptiesACell()
        {
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                // Tool numbers 0 to 6 each build the asset type with the same number, in row 0 at
                // the column equal to the tool number.
                for (int tool = 0; tool < 7; tool++)
                {
                    game.Build(tool, tool, 0);
                    Assert.Equal((Asset.AType)tool, game.Cells[tool, 0].AssetType);
                }

                // A block replaces what was there, and the delete tool empties the cell.
                game.Build(0, 1, 0);
                // Tool 0 over the gel that tool 1 left at column 1 swaps in a normal block.
                Assert.Equal(Asset.AType.BLOCK_NORMAL, game.Cells[1, 0].AssetType);
                // Tool 7, one past the block tools, deletes: the asset goes and every surface slot
                // of the cell becomes null.
                game.Build(7, 2, 0);
                Assert.Null(game.Cells[2, 0].Asset);
                Assert.All(game.Cells[2, 0].Surfaces, surface => Assert.Null(surface));

                // A click outside the toolbox and the grid changes nothing.
                game.Build(0, 3, 0);
                game.Click(new Vector2(5, 5));
                Assert.Equal(Asset.AType.BLOCK_NORMAL, game.Cells[3, 0].AssetType);
            }
        }

        [Fact]
        public void BuildingRebuildsTheSurfacesOfTheCellAndItsNeighbours()
        {
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                // A lone block at column 4 has a right wall while column 5 is empty.
                game.Build(0, 4, 0);
                Assert.NotNull(game.Cells[4, 0].Surfaces[(int)Cell.SurfaceType.RIGHT]);

                // Gel built beside it closes both facing sides, so neither cell keeps a wall
                // between them.
                game.Build(1, 5, 0);
                Assert.Null(game.Cells[4, 0].Surfaces[(int)Cell.SurfaceType.RIGHT]);
                Assert.Null(game.Cells[5, 0].Surfaces[(int)Cell.SurfaceType.LEFT]);

                // A block stacked on top hides the lower cell's top surface, and the new top is
                // stored in world coordinates.
                game.Build(0, 4, 1);
                Assert.Null(game.Cells[4, 0].Surfaces[(int)Cell.SurfaceType.REGULAR_TOP]);
                Assert.Equal(new Vector2(330, 480), game.Cells[4, 1].Surfaces[(int)Cell.SurfaceType.REGULAR_TOP].V1);

                // Deleting the upper block brings the lower top back, so a delete also rebuilds
                // the neighbours.
                game.Build(7, 4, 1);
                Assert.NotNull(game.Cells[4, 0].Surfaces[(int)Cell.SurfaceType.REGULAR_TOP]);
            }
        }

        [Fact]
        public void RightClicksDropPeasUpToTheLimit()
        {
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                // Twelve right clicks 50 pixels apart, starting at x = 100, each try to drop a
                // pea.
                for (int i = 0; i < 12; i++)
                {
                    game.Click(new Vector2(100 + i * 50, 100), MouseButtons.RIGHT);
                }
                // Only ten are spawned and kept as entities; the last two clicks add nothing.
                Assert.Equal(10, game.PeasSpawned);
                Assert.Equal(10, game.Entities.Count);
                // The second pea sits where the second click fell, 100 + 1 × 50 = 150, and is
                // already pathfinding before any frame has run.
                Assert.Equal(new Vector2(150, 100), game.Entities[1].Position);
                Assert.Equal(State.PATHFINDING, game.Entities[1].State);
            }
        }

        [Fact]
        public void CtrlSSavesTheLayoutAndCtrlLLoadsItBack()
        {
            // Old saves are cleared first so the File.Exists check can only pass on a file this
            // test writes.
            TestGame.ClearSaves();
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                game.Build(2, 3, 0);
                game.Build(1, 4, 0);
                // Ctrl with S, here on the left Control key, writes the layout of episode 1's
                // first mission to game-E1M01.sav beside the test binaries.
                game.Key((byte)Keys.S, SpecialKeys.LEFT_CONTROL);
                Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "game-E1M01.sav")));

                // The layout is then changed: the ramp is deleted and a block is put above the
                // gel.
                game.Build(7, 3, 0);
                game.Build(0, 4, 1);
                // Loading with the right Control key restores the saved cells and drops the block
                // built after the save.
                game.Key((byte)Keys.L, SpecialKeys.RIGHT_CONTROL);

                Assert.Equal(Asset.AType.BLOCK_RAMP_L, game.Cells[3, 0].AssetType);
                // The loaded cell holds the very gel asset from game.Assets, not another instance.
                Assert.Same(game.Assets[(int)Asset.AType.BLOCK_GEL], game.Cells[4, 0].Asset);
                Assert.Null(game.Cells[4, 1].Asset);
                // Surfaces are rebuilt after loading: the ramp top and the gel top exist again,
                // and the ramp has no right wall because the gel closes that side.
                Assert.NotNull(game.Cells[3, 0].Surfaces[(int)Cell.SurfaceType.RAMP_L_TOP]);
                Assert.NotNull(game.Cells[4, 0].Surfaces[(int)Cell.SurfaceType.REGULAR_TOP]);
                Assert.Null(game.Cells[3, 0].Surfaces[(int)Cell.SurfaceType.RIGHT]);

                // Without Ctrl the keys do nothing.
                game.Build(7, 3, 0);
                // A plain L with no Control held does not load, so the deleted ramp cell stays
                // empty.
                game.Key((byte)Keys.L);
                Assert.Null(game.Cells[3, 0].Asset);
            }
        }

        [Fact]
        public void ClosingTheWindowEndsTheGame()
        {
            // Runs the built game as its own process from the test output directory, so its real
            // window and exit code can be checked.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "PeasGame.dll");
            start.WorkingDirectory = AppContext.BaseDirectory;
            using (Process game = Process.Start(start))
            {
                // A window may go between listing it and reading its process: the error that gives
                // is ignored, where Xlib's own handler would end the process.
                XSetErrorHandler(sIgnoreErrors);
                // A null name opens the display named by the DISPLAY environment variable.
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                IntPtr window = IntPtr.Zero;
                // Polls every 100 ms, up to 300 times, about thirty seconds, for a window that
                // carries the game's process id.
                for (int tries = 0; tries < 300 && window == IntPtr.Zero; tries++)
                {
                    Thread.Sleep(100);
                    window = FindWindow(display, XDefaultRootWindow(display), XInternAtom(display, "_NET_WM_PID", false), game.Id);
                }
                Assert.NotEqual(IntPtr.Zero, window);

                // What a window manager sends when the player closes the window; sent again while the
                // game may still be starting, to the window found anew, as its first window may go.
                XClientMessageEvent close = new XClientMessageEvent();
                close.type = 33;
                close.message_type = XInternAtom(display, "WM_PROTOCOLS", false);
                // Format 32 marks the data as 32-bit values; data0 carries the WM_DELETE_WINDOW
                // atom, the request to close.
                close.format = 32;
                close.data0 = XInternAtom(display, "WM_DELETE_WINDOW", false);
                bool exited = false;
                // Up to 15 rounds, each sending the request and then waiting two seconds; the loop
                // ends as soon as the process exits.
                for (int tries = 0; tries < 15 && !exited; tries++)
                {
                    window = FindWindow(display, XDefaultRootWindow(display), XInternAtom(display, "_NET_WM_PID", false), game.Id);
                    close.window = window;
                    XSendEvent(display, window, false, IntPtr.Zero, ref close);
                    // XFlush pushes the buffered request to the X server now instead of leaving it
                    // in Xlib's queue.
                    XFlush(display);
                    exited = game.WaitForExit(2000);
                }
                XCloseDisplay(display);
                // A game that did not exit is killed so it does not outlive the test, and the
                // assertion below then fails.
                if (!exited)
                {
                    game.Kill();
                }
                Assert.True(exited);
                // Closing must end the process with exit code 0.
                Assert.Equal(0, game.ExitCode);
            }
        }

        /// <summary>
        /// The window of the process, among the parent's descendants; the tests' own games have
        /// windows of the same name.
        /// </summary>
        static IntPtr FindWindow(IntPtr display, IntPtr parent, IntPtr pidAtom, int pid)
        {
            IntPtr root, grandParent, children;
            uint count;
            // Searches depth first. A child whose pid property matches is returned; otherwise its
            // own children are searched. The first match in XQueryTree's order wins, and
            // IntPtr.Zero means none was found.
            XQueryTree(display, parent, out root, out grandParent, out children, out count);
            IntPtr found = IntPtr.Zero;
            for (int i = 0; i < count && found == IntPtr.Zero; i++)
            {
                IntPtr child = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                IntPtr type, items, bytesAfter, value;
                int format;
                // Reads one item from offset 0 with any property type (IntPtr.Zero is
                // AnyPropertyType). A result of 0 is Success, and the first 32 bits of the value
                // are compared with the pid.
                if (XGetWindowProperty(display, child, pidAtom, IntPtr.Zero, (IntPtr)1, false, IntPtr.Zero, out type, out format, out items, out bytesAfter, out value) == 0 &&
                    value != IntPtr.Zero && Marshal.ReadInt32(value) == pid)
                {
                    found = child;
                }
                else
                {
                    found = FindWindow(display, child, pidAtom, pid);
                }
            }
            return found;
        }

        /// <summary>
        /// Holds the leading fields of Xlib's client message event in their order, with data0 as
        /// the first item of its data. The fixed Size pads the struct so that XSendEvent, which
        /// reads a whole event, stays inside it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr data0;
        }

        delegate int XErrorHandler(IntPtr display, IntPtr errorEvent);
        /// <summary>
        /// Kept in a static field so the delegate handed to XSetErrorHandler stays alive while Xlib
        /// holds its function pointer; it returns 0 for every error.
        /// </summary>
        static XErrorHandler sIgnoreErrors = (display, errorEvent) => 0;

        /// <summary>
        /// Bindings into the system X11 library, so the window test needs an X display.
        /// </summary>
        [DllImport("libX11.so.6")] static extern IntPtr XSetErrorHandler(XErrorHandler handler);
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] static extern int XGetWindowProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr type,
            out IntPtr actualType, out int actualFormat, out IntPtr items, out IntPtr bytesAfter, out IntPtr value);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, ref XClientMessageEvent sendEvent);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
    }
}
