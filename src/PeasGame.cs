/*
 * Runs a game on a 10 by 10 grid where the player places blocks, ramps and springs, spawns peas,
 * and tries to reach a target score before time or peas run out. LoadContent reads the tuning
 * file, missions, UI screens and textures, then lays out the toolbox, grid cells and boundary
 * surfaces. Each frame, Update passes the input the UI hands back to tool selection, cell
 * placement and pea spawning, lets every entity think, and runs the end-of-level flow through the
 * high-score screens. Draw renders back to front, with the cursor last. Entities receive the game
 * instance, and the public grid, surface, setting and scoring members are what they can reach.
 * Every cell edit is followed by UpdateCellConnections, and Ctrl+S or Ctrl+L writes or reads the
 * grid as XML for each level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using EasyConfig;
using PlayWithYourPeas.Input;
using PlayWithYourPeas.UI;
using PlayWithYourPeas.UI.Widgets;

namespace PlayWithYourPeas
{
    public class PeasGame : Microsoft.Xna.Framework.Game
    {
        #region Types and Consts

        /// <summary>
        /// Names the nine slots of a 3x3 neighbourhood in row-major order from the top-left. This
        /// matches the index y * 3 + x that GatherCells fills, so C (value 4) is the centre cell.
        /// Count is 9 and Invalid shares that value.
        /// </summary>
        public enum CellLocations
        {
            NW, N, NE,
            W,   C,  E,
            SW, S, SE,
            Count, Invalid = Count
        };
        /// <summary>
        /// Why a level ended, as reported by GameEndReason. Count, which Invalid shares, is what
        /// that property returns while the level is still running.
        /// </summary>
        public enum GameEnd
        {
            WON_POINTS,
            LOST_TIME,
            LOST_PEAS_DEAD,
            Count,
            Invalid = Count
        }
        /// <summary>
        /// Grid size in cells. It sizes mCells and the 100-entry save array, and it bounds every
        /// grid check.
        /// </summary>
        public const int kGameGridCellsW = 10;
        public const int kGameGridCellsH = 10;

        /// <summary>
        /// Serialized with XmlSerializer by DoSaveGame and DoLoadGame, which works on public
        /// fields. The grid is stored as a flat array because XmlSerializer cannot handle
        /// multidimensional arrays.
        /// </summary>
        [Serializable]
        public class SaveGameData
        {
            public DateTime CreationDate;
            public Cell[] Cells;
        };

        /// <summary>
        /// Indices into mAssetTextures. LoadContent fills each entry from the content name beside
        /// it, and Count sizes the array, so a new texture needs an entry here before Count and a
        /// load line there.
        /// </summary>
        private enum Textures
        {
            BACKGROUND,

            CLOUD1,
            CLOUD2,
            CLOUD3,

            LOGO,

            PLATE,

            TOOLBOX,
            TOOL_SELECTED,
            TOOL_BLOCK_NORMAL,
            TOOL_BLOCK_GEL,
            TOOL_BLOCK_RAMP_L,
            TOOL_BLOCK_RAMP_R,
            TOOL_BLOCK_RAMP_TL,
            TOOL_BLOCK_RAMP_TR,
            TOOL_SPRING,
            TOOL_DELETE,

            CURSOR_NORMAL,
            CURSOR_DELETE,

            SHADOW_BLOCK,
            SHADOW_BLOCK_RAMP_TL,
            SHADOW_BLOCK_RAMP_TR,

            BLOCK_NORMAL,
            BLOCK_GEL,
            BLOCK_RAMP_L,
            BLOCK_RAMP_R,
            BLOCK_RAMP_TL,
            BLOCK_RAMP_TR,
            SPRING,

            PLACE_BLOCK_NORMAL,
            PLACE_BLOCK_GEL,
            PLACE_BLOCK_RAMP_L,
            PLACE_BLOCK_RAMP_R,
            PLACE_BLOCK_RAMP_TL,
            PLACE_BLOCK_RAMP_TR,
            PLACE_SPRING,

            FLAG_POLE,
            FLAG_GOOD,
            FLAG_BAD,

            PEA_SHADOW,
            PEA_NORMAL,
            PEA_HAPPY,
            PEA_HURT,
            PEA_GHOST,

            ICON_HAPPY_POINTS,
            ICON_TIME,
            ICON_LIVES,

	        ALERT_BOOM,
	        ALERT_NINJA,
	        ALERT_TRAP,

	        Count,
        }
        /// <summary>
        /// Tool order here is the top-to-bottom order of buttons in the toolbox and the index into
        /// mToolboxButtonPositions. mSelectedButton defaults to the first entry, so play starts
        /// with the normal block selected.
        /// </summary>
        private enum ToolboxButtons
        {
            PLACE_BLOCK_NORMAL,
            PLACE_BLOCK_GEL,
            PLACE_BLOCK_RAMP_L,
            PLACE_BLOCK_RAMP_R,
            PLACE_BLOCK_RAMP_TL,
            PLACE_BLOCK_RAMP_TR,
            PLACE_SPRING,
            DELETE,
            Count
        }

        #endregion

        #region Variables

        /// <summary>
        /// Mission progress and high-score tables. Both load in LoadContent and supply the level
        /// name, limits and score tables that IsGameOver, the HUD and the end-of-level flow read.
        /// </summary>
        Missions mMissions = new Missions();
        HighScores mHighScores = new HighScores();

        GraphicsDeviceManager mGraphics;
        SpriteBatch mSpriteBatch;
        Texture2D[] mAssetTextures = new Texture2D[(int)Textures.Count];
        /// <summary>
        /// Sized so that Asset.AType.PEA is the highest valid index. An AType value after PEA would
        /// fall outside this array.
        /// </summary>
        Asset[] mAssets = new Asset[(int)Asset.AType.PEA + 1];
        PrimitiveBatch mPrimitiveBatch;

        SpriteFont mFontPlain;
        SpriteFont mFontSmall;
        SpriteFont mFontRegular;
        SpriteFont mFontLarge;

        // Configuration
        ConfigFile mConfig;

        #region Cloud class

        /// <summary>
        /// A background cloud that drifts right. Its velocity is a fraction of viewport width per
        /// second (see Update), not pixels.
        /// </summary>
        private class Cloud
        {
            public Texture2D mTexture;

            public Vector2 mPosition = Vector2.Zero;
            public Vector2 mVelocity = Vector2.Zero;
        }

        #endregion

        #region Scored Point entry

        /// <summary>
        /// Snapshot of a score award, drawn as floating text. The position is copied from the
        /// entity when it scores and raised 50 pixels, so the label does not follow the pea
        /// afterwards.
        /// </summary>
        private class ScoredPea
        {
            private Vector2 mPosition;
            private long mScore;

            public ScoredPea(Entity entity, long score)
            {
                mPosition = entity.Position;
                mPosition.Y -= 50.0f;
                mScore = score;
            }

            public Vector2 Position
            {
                get { return mPosition; }
                set { mPosition = value; }
            }
            public long Score
            {
                get { return mScore; }
            }
        }

        #endregion

        #region New Item display wrapper class

        /// <summary>
        /// Pairs an item with an age in seconds. Draw adds the frame time to Age and removes the
        /// item once it reaches one second.
        /// </summary>
        private class DisplayItem<T>
        {
            private T mItem;
            private float mAge;

            public DisplayItem(T item)
            {
                mItem = item;
            }

            public T Item
            {
                get { return mItem; }
            }
            public float Age
            {
                get { return mAge; }
                set { mAge = value; }
            }
        }

        #endregion

        #region New Line (w/ 2 points) Display class

        private class Line
        {
            public Vector2 P0, P1;

            public Line(Vector2 p0, Vector2 p1)
            {
                P0 = p0;
                P1 = p1;
            }
        };

        #endregion

        /// <summary>
        /// Debug overlays fed by AddDebugString, AddDebugSurface and AddDebugLine, each entry
        /// lasting about one second of drawn frames. Strings appear only when mEnableDebugText is
        /// set and surfaces only with mEnableDebugSurfaces, while lines are always drawn.
        /// </summary>
        private List<DisplayItem<string>>   mDebugStrings   = new List<DisplayItem<string>>();
        private List<DisplayItem<Surface>>  mDebugSurfaces  = new List<DisplayItem<Surface>>();
        private List<DisplayItem<Line>>     mDebugLines     = new List<DisplayItem<Line>>();
        private bool mEnableDebugText       = true;
        private bool mEnableDebugSurfaces   = false;
        /// <summary>
        /// When set together with mEnableDebugSurfaces, Draw also outlines every surface around the
        /// cell under the mouse, rebuilt each frame.
        /// </summary>
        private bool mEnableAllSurfaceDebugging = false;

        // Drawing.

        // Background
        Vector2 mGameGridOrigin     = Vector2.Zero;

        Vector2 mBackgroundPosition = Vector2.Zero;

        Cloud[] mClouds = new Cloud[3];

        // Tray
        Vector2 mPlatePosition      = Vector2.Zero;

        // Toolbox
        Vector2 mToolboxPosition        = Vector2.Zero;
        Vector2 mToolSelectionOffset    = Vector2.Zero;
        Vector2[] mToolboxButtonPositions = new Vector2[(int)ToolboxButtons.Count];
        ToolboxButtons mSelectedButton;

        // Game Objects.
        Cell[,]         mCells         = new Cell[kGameGridCellsW, kGameGridCellsH];
        /// <summary>
        /// Floor, left wall and right wall of the grid. LoadContent builds them, and GatherSurfaces
        /// appends them to every result.
        /// </summary>
        Surface[]       mGameBoundary  = new Surface[3];
        List<Entity>    mEntities      = new List<Entity>();
        /// <summary>
        /// Latch for the end-of-level flow. It is true while a level runs and is cleared on the
        /// first frame IsGameOver holds, so the score screen opens only once; ResetLevel sets it
        /// again.
        /// </summary>
        bool            mIsGamePlaying = false;

        // Properties
        float mPeaRadius            = 12.0f;
        /// <summary>
        /// mScore grows only through ScorePea. mPeasSpawned counts right-click spawns against the
        /// mission's pea limit and only goes back to zero in ResetLevel.
        /// </summary>
        long mScore                 = 0;
        int mPeasSpawned            = 0;

        List<DisplayItem<ScoredPea>> mScoredPeas = new List<DisplayItem<ScoredPea>>();

        // Input.
        Input.Manager mInputManager = null;

        // UI
        UI.Manager mUIManager = null;

        // Time
        float mTotalElapsedSeconds = 0.0f;

        #endregion

        #region Methods

        public PeasGame()
            : base()
        {
            mGraphics = new GraphicsDeviceManager(this);
            // XNA 3.1's default back buffer, which the layout assumes.
            mGraphics.PreferredBackBufferWidth = 800;
            mGraphics.PreferredBackBufferHeight = 600;
            // Every Content.Load name in LoadContent resolves relative to this folder.
            this.Content.RootDirectory = "Content";

            Window.Title = "Play With Your Peas";
        }
        /// <summary>
        /// Game.Initialize runs LoadContent, so the UI, missions and grid exist before the input
        /// manager is created and the level is marked as playing.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            mInputManager = new Input.Manager();

            mIsGamePlaying = true;
        }
        /// <summary>
        /// Maps the clicked episode button to a zero-based episode index and hides the start
        /// screen. Hiding that screen is what lets Update start advancing time and handling game
        /// input. A sender that is not a Button leaves episode 0.
        /// </summary>
        private void OnClickStartGame(object sender, ButtonEventArgs e)
        {
            int episode = 0;

            Button btn = sender as Button;
            if (btn != null)
            {
                if (btn.Name == "btnEpisode1")
                {
                    episode = 0;
                }
                else if (btn.Name == "btnEpisode2")
                {
                    episode = 1;
                }
                else if (btn.Name == "btnEpisode3")
                {
                    episode = 2;
                }
                else
                {
                    // Any other button name is rejected, so only the three episode buttons may use
                    // this handler.
                    throw new ArgumentOutOfRangeException("btnEpisode");
                }
            }

            mMissions.CurrentEpisode = episode;
            mUIManager.Hide("scnStartGame");
        }
        /// <summary>
        /// Closing the table lets Update move on to the next level, or reset, once neither score
        /// screen is showing.
        /// </summary>
        private void OnClickHighScoreContinue(object sender, ButtonEventArgs e)
        {
            mUIManager.Hide("scnHighScoreTable");
        }
        /// <summary>
        /// Records the entry only when the name box holds text; otherwise the screen stays open.
        /// The time stored is whole elapsed seconds: TimeLimit - (TimeLimit - (int)elapsed), so
        /// 47.8 s elapsed gives 47. That value is fixed because the clock stops advancing once the
        /// game is over.
        /// </summary>
        private void OnClickNewHighScoreContinue(object sender, ButtonEventArgs e)
        {
            Screen newHighScore = mUIManager.FindScreen("scnNewHighScore");
            if (newHighScore != null)
            {
                Textbox name = newHighScore.FindWidget("txtName") as Textbox;
                if (name != null && name.Text.Length > 0)
                {
                    int time = TimeLimit - SecondsRemaining;
                    HighScores.Score score = new HighScores.Score(name.Text, time, DateTime.Now);
                    mHighScores.NewScore(mMissions, score);

                    // Swapping one score screen for the other keeps a score screen open, so Update
                    // keeps waiting before it leaves the level.
                    mUIManager.Hide("scnNewHighScore");

                    mHighScores.UpdateUI(mMissions, mUIManager);
                    mUIManager.Show("scnHighScoreTable");
                }
            }
        }
        /// <summary>
        /// Order matters here. The configuration must load before GetSetting reads the pea radius,
        /// the UI must load before its buttons are wired, and textures must load before any layout
        /// that uses their sizes.
        /// </summary>
        protected override void LoadContent()
        {
            // Load Configuration
            string fileName = Path.Combine(StorageContainer.TitleLocation, "Content/tuning.ini");
            mConfig = new ConfigFile(fileName);

            // Load Missions
            mMissions.Load();

            // Load UI

            mUIManager = new UI.Manager();
            mUIManager.Load();

            // The start screen reads the names of the first three episodes, so Missions must
            // expose at least three episodes whenever those buttons exist.
            Screen startGame = mUIManager.FindScreen("scnStartGame");
            if (startGame != null)
            {
                Missions.Episode[] episodes = mMissions.Episodes;

                Button episode1 = startGame.FindWidget("btnEpisode1") as Button;
                if (episode1 != null)
                {
                    episode1.Label = episodes[0].Name;
                    episode1.OnClick += OnClickStartGame;
                }
                Button episode2 = startGame.FindWidget("btnEpisode2") as Button;
                if (episode2 != null)
                {
                    episode2.Label = episodes[1].Name;
                    episode2.OnClick += OnClickStartGame;
                }
                Button episode3 = startGame.FindWidget("btnEpisode3") as Button;
                if (episode3 != null)
                {
                    episode3.Label = episodes[2].Name;
                    episode3.OnClick += OnClickStartGame;
                }

                // While this screen is shown, Update keeps gameplay paused until an episode is
                // picked.
                mUIManager.Show(startGame);
            }

            // Find a reference to the new high-score registration screen.
            Screen newHighScore = mUIManager.FindScreen("scnNewHighScore");
            if (newHighScore != null)
            {
                Button btnNewHighScoreOk = newHighScore.FindWidget("btnContinue") as Button;
                if (btnNewHighScoreOk != null)
                {
                    btnNewHighScoreOk.OnClick += OnClickNewHighScoreContinue;
                }
            }

            // Find a reference to the high-scores screen.
            Screen highScoreTable = mUIManager.FindScreen("scnHighScoreTable");
            if (highScoreTable != null)
            {
                Button btnHighScoreOk = highScoreTable.FindWidget("btnContinue") as Button;
                if (btnHighScoreOk != null)
                {
                    btnHighScoreOk.OnClick += OnClickHighScoreContinue;
                }
            }
            
            // Load High Scores
            mHighScores.Load();

            // Asset Parameters.
            this.mPeaRadius             = GetSetting("gameplay", "pea_radius").GetValueAsFloat();

            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mPrimitiveBatch = new PrimitiveBatch(GraphicsDevice);

            mFontPlain   = Content.Load<SpriteFont>("Chica Mono");
            mFontSmall   = Content.Load<SpriteFont>("Comic Book Commando Small");
            mFontRegular = Content.Load<SpriteFont>("Comic Book Commando");
            mFontLarge   = Content.Load<SpriteFont>("Comic Book Commando Large");

            // Load Textures.
            mAssetTextures[(int)Textures.BACKGROUND]            = Content.Load<Texture2D>("Background");

            mAssetTextures[(int)Textures.CLOUD1]                = Content.Load<Texture2D>("Cloud1");
            mAssetTextures[(int)Textures.CLOUD2]                = Content.Load<Texture2D>("Cloud2");
            mAssetTextures[(int)Textures.CLOUD3]                = Content.Load<Texture2D>("Cloud3");

            mAssetTextures[(int)Textures.LOGO]                  = Content.Load<Texture2D>("Logo");

            mAssetTextures[(int)Textures.PLATE]                 = Content.Load<Texture2D>("Plate");

            mAssetTextures[(int)Textures.TOOLBOX]               = Content.Load<Texture2D>("Tool-Background");
            mAssetTextures[(int)Textures.TOOL_SELECTED]         = Content.Load<Texture2D>("Tool-Selected");
            mAssetTextures[(int)Textures.TOOL_BLOCK_NORMAL]     = Content.Load<Texture2D>("Tool-StandardBlock");
            mAssetTextures[(int)Textures.TOOL_BLOCK_GEL]        = Content.Load<Texture2D>("Tool-GelBlock");
            mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_L]     = Content.Load<Texture2D>("Tool-LeftRamp");
            mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_R]     = Content.Load<Texture2D>("Tool-RightRamp");
            mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TL]    = Content.Load<Texture2D>("Tool-TopLeftRamp");
            mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TR]    = Content.Load<Texture2D>("Tool-TopRightRamp");
            mAssetTextures[(int)Textures.TOOL_SPRING]           = Content.Load<Texture2D>("Tool-Spring");
            mAssetTextures[(int)Textures.TOOL_DELETE]           = Content.Load<Texture2D>("Tool-Delete");

            mAssetTextures[(int)Textures.CURSOR_NORMAL]         = Content.Load<Texture2D>("Pointer-Standard");
            mAssetTextures[(int)Textures.CURSOR_DELETE]         = Content.Load<Texture2D>("Pointer-Delete");

            mAssetTextures[(int)Textures.SHADOW_BLOCK]          = Content.Load<Texture2D>("Block-Shadow");
            mAssetTextures[(int)Textures.SHADOW_BLOCK_RAMP_TL]  = Content.Load<Texture2D>("Block-Shadow-TopLeftRamp");
            mAssetTextures[(int)Textures.SHADOW_BLOCK_RAMP_TR]  = Content.Load<Texture2D>("Block-Shadow-TopRightRamp");

            mAssetTextures[(int)Textures.BLOCK_NORMAL]          = Content.Load<Texture2D>("Block-Normal");
            mAssetTextures[(int)Textures.BLOCK_GEL]             = Content.Load<Texture2D>("Block-Gel");
            mAssetTextures[(int)Textures.BLOCK_RAMP_L]          = Content.Load<Texture2D>("Block-LeftRamp");
            mAssetTextures[(int)Textures.BLOCK_RAMP_R]          = Content.Load<Texture2D>("Block-RightRamp");
            mAssetTextures[(int)Textures.BLOCK_RAMP_TL]         = Content.Load<Texture2D>("Block-TopLeftRamp");
            mAssetTextures[(int)Textures.BLOCK_RAMP_TR]         = Content.Load<Texture2D>("Block-TopRightRamp");
            mAssetTextures[(int)Textures.SPRING]                = Content.Load<Texture2D>("Block-Spring");

            mAssetTextures[(int)Textures.PLACE_BLOCK_NORMAL]    = Content.Load<Texture2D>("Block-Place-Normal");
            mAssetTextures[(int)Textures.PLACE_BLOCK_GEL]       = Content.Load<Texture2D>("Block-Place-Gel");
            mAssetTextures[(int)Textures.PLACE_BLOCK_RAMP_L]    = Content.Load<Texture2D>("Block-Place-LeftRamp");
            mAssetTextures[(int)Textures.PLACE_BLOCK_RAMP_R]    = Content.Load<Texture2D>("Block-Place-RightRamp");
            mAssetTextures[(int)Textures.PLACE_BLOCK_RAMP_TL]   = Content.Load<Texture2D>("Block-Place-TopLeftRamp");
            mAssetTextures[(int)Textures.PLACE_BLOCK_RAMP_TR]   = Content.Load<Texture2D>("Block-Place-TopRightRamp");
            mAssetTextures[(int)Textures.PLACE_SPRING]          = Content.Load<Texture2D>("Block-Place-Spring");

            mAssetTextures[(int)Textures.FLAG_POLE]             = Content.Load<Texture2D>("Flag-Pole");
            mAssetTextures[(int)Textures.FLAG_GOOD]             = Content.Load<Texture2D>("Flag-Good");
            mAssetTextures[(int)Textures.FLAG_BAD]              = Content.Load<Texture2D>("Flag-Bad");

            mAssetTextures[(int)Textures.PEA_SHADOW]            = Content.Load<Texture2D>("Pea-Shadow");
            mAssetTextures[(int)Textures.PEA_NORMAL]            = Content.Load<Texture2D>("Pea-Standard");
            mAssetTextures[(int)Textures.PEA_HAPPY]             = Content.Load<Texture2D>("Pea-Happy");
            mAssetTextures[(int)Textures.PEA_HURT]              = Content.Load<Texture2D>("Pea-Hurt");
            mAssetTextures[(int)Textures.PEA_GHOST]             = Content.Load<Texture2D>("Pea-Ghost");

            mAssetTextures[(int)Textures.ICON_HAPPY_POINTS]     = Content.Load<Texture2D>("Icon-HappyPoints");
            mAssetTextures[(int)Textures.ICON_TIME]             = Content.Load<Texture2D>("Icon-Time");
            mAssetTextures[(int)Textures.ICON_LIVES]            = Content.Load<Texture2D>("Icon-Lives");

		    mAssetTextures[(int)Textures.ALERT_BOOM]            = Content.Load<Texture2D>("Alert-Boom");
		    mAssetTextures[(int)Textures.ALERT_NINJA]           = Content.Load<Texture2D>("Alert-Ninja");
		    mAssetTextures[(int)Textures.ALERT_TRAP]            = Content.Load<Texture2D>("Alert-Trap");

            // The background is drawn one pixel up and left of the window corner.
            mBackgroundPosition.X = -1;
            mBackgroundPosition.Y = -1;

            // The plate is centred horizontally and sits 5 pixels above the bottom. For example, a
            // 600-pixel plate on the 800-pixel viewport lands at X = 100.
            mPlatePosition.X = (mGraphics.GraphicsDevice.Viewport.Width - mAssetTextures[(int)Textures.PLATE].Width) / 2;
            mPlatePosition.Y = mGraphics.GraphicsDevice.Viewport.Height - mAssetTextures[(int)Textures.PLATE].Height - 5;
            
            // The toolbox sits against the right edge, centred vertically and then raised 15
            // pixels.
            mToolboxPosition.X = mGraphics.GraphicsDevice.Viewport.Width - mAssetTextures[(int)Textures.TOOLBOX].Width;
            mToolboxPosition.Y = (mGraphics.GraphicsDevice.Viewport.Height - mAssetTextures[(int)Textures.TOOLBOX].Height) / 2 - 15;

            // The negative half of the size difference centres the selection highlight over a
            // button: a 60-pixel highlight on a 50-pixel button gives -5. Texture sizes are ints,
            // so an odd difference is truncated.
            mToolSelectionOffset.X = -(mAssetTextures[(int)Textures.TOOL_SELECTED].Width - mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Width) / 2;
            mToolSelectionOffset.Y = -(mAssetTextures[(int)Textures.TOOL_SELECTED].Height - mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Height) / 2;

            // Buttons are stacked in a column centred in the toolbox, and the gel tool's size is
            // used for every button. The total column height is 8 button heights plus 7 gaps of 3
            // pixels, and the int casts put the column on whole pixels.
            float buttonSpacing = 3;
            float offsetXpos = (int)(mToolboxPosition.X + (mAssetTextures[(int)Textures.TOOLBOX].Width - mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Width) / 2);
            float offsetYpos = (int)(mToolboxPosition.Y + (mAssetTextures[(int)Textures.TOOLBOX].Height - (mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Height * (int)ToolboxButtons.Count + buttonSpacing * ((int)ToolboxButtons.Count - 1))) / 2);
            // Each later button starts 3 pixels below the bottom of the one above. The order here
            // must match ToolboxButtons and the hit tests in UpdateMouseInput.
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].X  = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].Y  = offsetYpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL].X     = offsetXpos; 
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL].Y     = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_NORMAL].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L].X  = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L].Y  = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL].Y         + mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R].X  = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R].Y  = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L].Y     + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_L].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL].X = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL].Y = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R].Y     + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_R].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR].X = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR].Y = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL].Y    + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TL].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING].X        = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING].Y        = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR].Y    + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TR].Height;
            mToolboxButtonPositions[(int)ToolboxButtons.DELETE].X              = offsetXpos;
            mToolboxButtonPositions[(int)ToolboxButtons.DELETE].Y              = buttonSpacing + mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING].Y             + mAssetTextures[(int)Textures.TOOL_SPRING].Height;

            // Seeded from the current millisecond, 0 to 999, so cloud start positions vary between
            // runs.
            Random rand = new Random(DateTime.Now.Millisecond);
            // Each cloud starts at a random X across the viewport at a fixed height. Velocities
            // are in viewport widths per second, so 0.02 on an 800-pixel viewport is 16 pixels per
            // second.
            mClouds[0] = new Cloud();
            mClouds[0].mTexture = mAssetTextures[(int)Textures.CLOUD3];
            mClouds[0].mPosition.X = rand.Next(0, mGraphics.GraphicsDevice.Viewport.Width);
            mClouds[0].mPosition.Y = 50;
            mClouds[0].mVelocity.X = 0.02f;
            mClouds[0].mVelocity.Y = 0.00f;

            mClouds[1] = new Cloud();
            mClouds[1].mTexture = mAssetTextures[(int)Textures.CLOUD1];
            mClouds[1].mPosition.X = rand.Next(0, mGraphics.GraphicsDevice.Viewport.Width);
            mClouds[1].mPosition.Y = 75;
            mClouds[1].mVelocity.X = 0.0025f;
            mClouds[1].mVelocity.Y = 0.00f;

            mClouds[2] = new Cloud();
            mClouds[2].mTexture = mAssetTextures[(int)Textures.CLOUD2];
            mClouds[2].mPosition.X = rand.Next(0, mGraphics.GraphicsDevice.Viewport.Width);
            mClouds[2].mPosition.Y = 200;
            mClouds[2].mVelocity.X = 0.01f;
            mClouds[2].mVelocity.Y = 0.00f;

            // The grid origin is the bottom-left corner of cell (0, 0), centred horizontally and
            // placed 5 pixels above the middle of the plate. Rows count upward from there.
            mGameGridOrigin.X = (mGraphics.GraphicsDevice.Viewport.Width - (Cell.kWidth * kGameGridCellsW)) / 2;
            mGameGridOrigin.Y = mPlatePosition.Y + mAssetTextures[(int)Textures.PLATE].Height / 2 - 5.0f;

            // Every cell is created empty at its own screen position; ResetLevel repeats this
            // loop.
            for (int y = 0; y < kGameGridCellsH; y++)
            {
                for (int x = 0; x < kGameGridCellsW; x++)
                {
                    Vector2 screenPos;
                    GetScreenLocation(x, y, out screenPos);

                    mCells[x, y] = new Cell(screenPos);
                }
            }

            // Build the screen boundaries.
            {
                // p0 to p3 become the grid's top-left, top-right, bottom-left and bottom-right
                // corners. GetScreenLocation returns a cell's top-left, so the bottom row is
                // shifted down one cell height and the right column right one cell width.
                Vector2 p0, p1, p2, p3;
                GetScreenLocation(0, kGameGridCellsH - 1, out p0);
                GetScreenLocation(kGameGridCellsW - 1, kGameGridCellsH - 1, out p1);
                GetScreenLocation(0, 0, out p2);
                GetScreenLocation(kGameGridCellsW - 1, 0, out p3);
                p2.Y += Cell.kHeight;
                p3.Y += Cell.kHeight;

                p1.X += Cell.kWidth;
                p3.X += Cell.kWidth;

                Vector2 vUp = new Vector2(0, -1);
                Vector2 vRight = new Vector2(1, 0);
                Vector2 vLeft = new Vector2(-1, 0);
                // The floor runs along the bottom edge with an upward vector. The two walls run up
                // the sides with vectors pointing back into the grid.
                mGameBoundary[0] = new Surface(p2, p3, vUp, vRight, null);
                mGameBoundary[1] = new Surface(p2, p0, vRight, vUp, null);
                mGameBoundary[2] = new Surface(p3, p1, vLeft, vUp, null);
            }

            // Block shadow offset
            Vector2 shadowOffset = new Vector2(0, 50);

            // AssetType Definitions.
            {
                // Block-like assets have two layers: index 0 is the shadow, drawn 50 pixels lower,
                // and index 1 is the block itself. Draw paints layer 0 for all cells before layer
                // 1, so shadows never cover neighbouring blocks.
                mAssets[(int)Asset.AType.BLOCK_NORMAL] = new Asset(2, Asset.AType.BLOCK_NORMAL);
                mAssets[(int)Asset.AType.BLOCK_NORMAL].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK], shadowOffset);
                mAssets[(int)Asset.AType.BLOCK_NORMAL].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_NORMAL]);

                mAssets[(int)Asset.AType.BLOCK_GEL] = new Asset(2, Asset.AType.BLOCK_GEL);
                mAssets[(int)Asset.AType.BLOCK_GEL].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK], shadowOffset);
                mAssets[(int)Asset.AType.BLOCK_GEL].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_GEL]);

                mAssets[(int)Asset.AType.BLOCK_RAMP_L] = new Asset(2, Asset.AType.BLOCK_RAMP_L);
                mAssets[(int)Asset.AType.BLOCK_RAMP_L].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK], shadowOffset);
                mAssets[(int)Asset.AType.BLOCK_RAMP_L].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_RAMP_L]);

                mAssets[(int)Asset.AType.BLOCK_RAMP_R] = new Asset(2, Asset.AType.BLOCK_RAMP_R);
                mAssets[(int)Asset.AType.BLOCK_RAMP_R].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK], shadowOffset);
                mAssets[(int)Asset.AType.BLOCK_RAMP_R].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_RAMP_R]);

                mAssets[(int)Asset.AType.BLOCK_RAMP_TL] = new Asset(2, Asset.AType.BLOCK_RAMP_TL);
                // Top ramps use their own shadow textures with a smaller 3-pixel drop.
                Vector2 ramp_shadow_off_tl = new Vector2(0, 3);
                mAssets[(int)Asset.AType.BLOCK_RAMP_TL].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK_RAMP_TL], ramp_shadow_off_tl);
                mAssets[(int)Asset.AType.BLOCK_RAMP_TL].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_RAMP_TL]);

                mAssets[(int)Asset.AType.BLOCK_RAMP_TR] = new Asset(2, Asset.AType.BLOCK_RAMP_TR);
                Vector2 ramp_shadow_off_tr = new Vector2(0, 3);
                mAssets[(int)Asset.AType.BLOCK_RAMP_TR].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK_RAMP_TR], ramp_shadow_off_tr);
                mAssets[(int)Asset.AType.BLOCK_RAMP_TR].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.BLOCK_RAMP_TR]);

                mAssets[(int)Asset.AType.SPRING] = new Asset(2, Asset.AType.SPRING);
                mAssets[(int)Asset.AType.SPRING].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.SHADOW_BLOCK], shadowOffset);
                mAssets[(int)Asset.AType.SPRING].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.SPRING]);
            }

            // AssetType Definitions.
            {
                // Flags draw the pole as layer 0 and the coloured flag as layer 1, both without
                // offset.
                mAssets[(int)Asset.AType.FLAG_GOOD] = new Asset(2, Asset.AType.FLAG_GOOD);
                mAssets[(int)Asset.AType.FLAG_GOOD].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.FLAG_POLE]);
                mAssets[(int)Asset.AType.FLAG_GOOD].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.FLAG_GOOD]);

                mAssets[(int)Asset.AType.FLAG_BAD] = new Asset(2, Asset.AType.FLAG_BAD);
                mAssets[(int)Asset.AType.FLAG_BAD].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.FLAG_POLE]);
                mAssets[(int)Asset.AType.FLAG_BAD].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.FLAG_BAD]);
            }

            // AssetType Definitions.
            {
                // The pea asset has five textures: a shadow at index 0 and four body variants at 1
                // to 4, each lifted 8 pixels so the body sits above its shadow. Draw only asks
                // entities for layers 0 and 1.
                mAssets[(int)Asset.AType.PEA] = new Asset(5, Asset.AType.PEA);
                Vector2 peaShadowOffset = new Vector2(0, 0);
                Vector2 peaBodyOffset = new Vector2(0, -8);
                mAssets[(int)Asset.AType.PEA].mTextures[0] = new Asset.Texture(mAssetTextures[(int)Textures.PEA_SHADOW], peaShadowOffset);
                mAssets[(int)Asset.AType.PEA].mTextures[1] = new Asset.Texture(mAssetTextures[(int)Textures.PEA_NORMAL], peaBodyOffset);
                mAssets[(int)Asset.AType.PEA].mTextures[2] = new Asset.Texture(mAssetTextures[(int)Textures.PEA_HAPPY], peaBodyOffset);
                mAssets[(int)Asset.AType.PEA].mTextures[3] = new Asset.Texture(mAssetTextures[(int)Textures.PEA_HURT], peaBodyOffset);
                mAssets[(int)Asset.AType.PEA].mTextures[4] = new Asset.Texture(mAssetTextures[(int)Textures.PEA_GHOST], peaBodyOffset);
            }
        }

        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Each frame reads input, lets the UI take its share, then either runs the level or
        /// handles its end. While the window is inactive, only the Back button check runs.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            if (this.IsActive == true)
            {
                float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Input stage.
                List<PlayWithYourPeas.Input.Event> inputEvents = mInputManager.Update();

                // Update UI
                List<PlayWithYourPeas.Input.Event> bufferedEvents = new List<Input.Event>(4);
                // Game handlers receive bufferedEvents, the list the UI hands back, rather than
                // the raw inputEvents. The list allocated above is replaced by this out argument.
                mUIManager.Update(deltaTime, inputEvents, out bufferedEvents);

                if (IsGameOver == false)
                {
                    // Update the game...
                    if (mUIManager.IsShown("scnStartGame") == false)
                    {
                        // While the start screen shows, the clock, clouds, input and entities are
                        // all frozen. Time only accumulates here, so it also stops once the game
                        // is over.
                        mTotalElapsedSeconds += deltaTime;

                        // Update Background
                        {
                            Viewport vp = this.mGraphics.GraphicsDevice.Viewport;
                            // Velocity is scaled by viewport width times frame time, which makes
                            // cloud speed independent of frame rate and screen width.
                            float vpMove = vp.Width * deltaTime;
                            foreach (Cloud c in mClouds)
                            {
                                c.mPosition += (c.mVelocity * vpMove);
                                // A cloud whose left edge has passed the right border re-enters
                                // with its right edge at the left border.
                                if (c.mPosition.X >= this.mGraphics.GraphicsDevice.Viewport.Width)
                                {
                                    c.mPosition.X = -c.mTexture.Width;
                                }
                            }
                        }

                        // Update Mouse Input.
                        UpdateMouseInput(bufferedEvents);
                        UpdateKeyboardInput(bufferedEvents);

                        // Update Entities
                        for (int i = 0; i < mEntities.Count; )
                        {
                            // The index advances only when the entity survives, because RemoveAt
                            // shifts the next entity into slot i. Count is re-read each pass, so
                            // entities added during Think are reached in the same loop.
                            State state = mEntities[i].Think(this, deltaTime);
                            if (state == State.DELETE)
                            {
                                mEntities.RemoveAt(i);
                                continue;
                            }

                            // Move on.
                            i++;
                        }
                    }
                }
                else
                {
                    // Runs once per level end. A win whose whole-second time qualifies opens name
                    // entry; any other result goes straight to the refreshed high-score table.
                    if (mIsGamePlaying == true)
                    {
                        mIsGamePlaying = false;
                        if (GameEndReason == GameEnd.WON_POINTS)
                        {
                            int time = TimeLimit - SecondsRemaining;
                            if (mHighScores.IsHighScore(mMissions, time) == true)
                            {
                                mUIManager.Show("scnNewHighScore");
                            }
                            else
                            {
                                mHighScores.UpdateUI(mMissions, mUIManager);
                                mUIManager.Show("scnHighScoreTable");
                            }
                        }
                        else
                        {
                            mHighScores.UpdateUI(mMissions, mUIManager);
                            mUIManager.Show("scnHighScoreTable");
                        }
                    }

                    // Once both score screens are closed, the level ends: a win advances and any
                    // loss restarts the same level.
                    if (mUIManager.IsShown("scnNewHighScore") == false &&
                        mUIManager.IsShown("scnHighScoreTable") == false)
                    {
                        if (GameEndReason == GameEnd.WON_POINTS)
                        {
                            ProceedToNextLevel();
                        }
                        else
                        {
                            ResetLevel();
                        }
                    }
                }
            }

            base.Update(gameTime);

            System.GC.Collect();
        }

        /// <summary>
        /// A right click spawns a pea at the click point, truncated to whole pixels, while fewer
        /// than the mission's pea limit have been spawned. A left click either picks a tool inside
        /// the toolbox or edits the grid cell under the cursor with the current tool. Clicks
        /// elsewhere do nothing.
        /// </summary>
        protected void UpdateMouseInput(List<PlayWithYourPeas.Input.Event> inputEvents)
        {
            // Process mouse events.
            foreach (PlayWithYourPeas.Input.Event e in inputEvents)
            {
                PlayWithYourPeas.Input.MouseClickEvent ce = e as PlayWithYourPeas.Input.MouseClickEvent;
                if (ce != null)
                {
                    if (ce.Button == MouseButtons.RIGHT)
                    {
                        if (mPeasSpawned < mMissions.CurrentPeaLimit)
                        {
                            mEntities.Add(new Entity(this, mAssets[(int)Asset.AType.PEA], 
                                new Vector2((int)ce.Position.X, (int)ce.Position.Y), State.PATHFINDING));
                            mPeasSpawned++;
                        }
                    }
                    else if (ce.Button == MouseButtons.LEFT)
                    {
                        // Is this click within the toolbox? If so, check for a tool selection.
                        if (ce.Position.X > mToolboxPosition.X &&
                            ce.Position.Y > mToolboxPosition.Y &&
                            ce.Position.X < mToolboxPosition.X + mAssetTextures[(int)Textures.TOOLBOX].Width &&
                            ce.Position.Y < mToolboxPosition.Y + mAssetTextures[(int)Textures.TOOLBOX].Height)
                        {
                            // All buttons share one column, so X is tested once. The Y tests use
                            // strict bounds, so a click on a 3-pixel gap or an exact edge selects
                            // nothing and keeps the previous tool.
                            if (ce.Position.X > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].X &&
                                ce.Position.X < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].X + mAssetTextures[(int)Textures.TOOL_BLOCK_NORMAL].Width)
                            {
                                if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].Y && 
                                    ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_NORMAL].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_NORMAL;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL].Y && 
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_GEL].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_GEL;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_L].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_RAMP_L;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_R].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_RAMP_R;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TL].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_RAMP_TL;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR].Y + mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TR].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_BLOCK_RAMP_TR;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING].Y + mAssetTextures[(int)Textures.TOOL_SPRING].Height)
                                {
                                    mSelectedButton = ToolboxButtons.PLACE_SPRING;
                                }
                                else if (ce.Position.Y > mToolboxButtonPositions[(int)ToolboxButtons.DELETE].Y &&
                                         ce.Position.Y < mToolboxButtonPositions[(int)ToolboxButtons.DELETE].Y + mAssetTextures[(int)Textures.TOOL_DELETE].Height)
                                {
                                    mSelectedButton = ToolboxButtons.DELETE;
                                }
                            }
                        }
                        else
                        {
                            // Placing overwrites whatever asset the cell held, and DELETE clears
                            // it. Clicks outside the grid are ignored.
                            int xPos, yPos;
                            if (GetGridLocation(ce.Position, out xPos, out yPos))
                            {
                                Asset asset = null;

                                if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_NORMAL)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_NORMAL];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_GEL)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_GEL];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_L)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_RAMP_L];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_R)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_RAMP_R];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_TL)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_RAMP_TL];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_TR)
                                {
                                    asset = mAssets[(int)Asset.AType.BLOCK_RAMP_TR];
                                }
                                else if (mSelectedButton == ToolboxButtons.PLACE_SPRING)
                                {
                                    asset = mAssets[(int)Asset.AType.SPRING];
                                }
                                else if (mSelectedButton == ToolboxButtons.DELETE)
                                {
                                    asset = null;
                                }

                                // UpdateCellConnections must follow every asset change, because
                                // the neighbours' connections depend on this cell.
                                mCells[xPos, yPos].Asset = asset;
                                UpdateCellConnections(xPos, yPos);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ctrl+S saves and Ctrl+L loads the grid for the current level, and either Control key
        /// works. The key code is compared as an int against the XNA Keys value.
        /// </summary>
        protected void UpdateKeyboardInput(List<PlayWithYourPeas.Input.Event> inputEvents)
        {
            foreach (PlayWithYourPeas.Input.Event e in inputEvents)
            {
                PlayWithYourPeas.Input.KeyPressEvent ke = e as PlayWithYourPeas.Input.KeyPressEvent;
                if (ke != null)
                {
                    if (ke.IsSpecialKeyDown(SpecialKeys.LEFT_CONTROL) ||
                        ke.IsSpecialKeyDown(SpecialKeys.RIGHT_CONTROL))
                    {
                        if (ke.Key == (int)Microsoft.Xna.Framework.Input.Keys.L)
                        {
                            DoLoadGame();
                        }
                        else if (ke.Key == (int)Microsoft.Xna.Framework.Input.Keys.S)
                        {
                            DoSaveGame();
                        }
                    }
                }
            }
        }
        public Asset[] Assets
        {
            get { return mAssets; }
        }
        public Cell[,] Cells
        {
            get { return this.mCells; }
        }
        public List<Entity> Entities
        {
            get { return this.mEntities; }
        }
        public float PeaRadius
        {
            get { return this.mPeaRadius; }
        }
        public long Score
        {
            get { return this.mScore; }
        }
        public int PeasSpawned
        {
            get { return this.mPeasSpawned; }
        }
        public string LevelName
        {
            get { return mMissions.CurrentLevelName; }
        }
        public int TimeLimit
        {
            get { return mMissions.CurrentTimeLimit; }
        }
        public long ScoreLimit
        {
            get { return mMissions.CurrentTargetScore; }
        }
        /// <summary>
        /// Whole seconds left, with elapsed time truncated: a 300-second limit with 10.7 s elapsed
        /// gives 290. The value reaches zero or below once the limit passes.
        /// </summary>
        public int SecondsRemaining
        {
            get { return TimeLimit - (int)mTotalElapsedSeconds; }
        }
        /// <summary>
        /// Counts every entity whose state is not DEAD, so dead entities still in the list are
        /// excluded. It walks the whole list on each call.
        /// </summary>
        public int LivePeaCount
        {
            get 
            {
                int count = 0;
                foreach (Entity e in mEntities)
                {
                    if (e.State != State.DEAD)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the third condition needs both the pea limit
        /// reached and no live entities. Nothing is cached; the conditions are re-evaluated on
        /// every call.
        /// </summary>
        public bool IsGameOver
        {
            get
            {
                return ((int)mTotalElapsedSeconds >= TimeLimit || 
                        mScore >= ScoreLimit || 
                        mPeasSpawned >= mMissions.CurrentPeaLimit && LivePeaCount == 0);
            }
        }
        /// <summary>
        /// Checks run in the same order as IsGameOver, so if the clock and the score target are
        /// both met on one frame the result is LOST_TIME.
        /// </summary>
        public GameEnd GameEndReason
        {
            get
            {
                if ((int)mTotalElapsedSeconds >= TimeLimit)
                {
                    return GameEnd.LOST_TIME;
                }
                else if (mScore >= ScoreLimit)
                {
                    return GameEnd.WON_POINTS;
                }
                else if (mPeasSpawned >= mMissions.CurrentPeaLimit && LivePeaCount == 0)
                {
                    return GameEnd.LOST_PEAS_DEAD;
                }
                return GameEnd.Count;
            }
        }

        /// <summary>
        /// Converts a screen point to grid coordinates with Floor, measuring Y upward from the
        /// origin because screen Y grows downward. A point 1.5 cell widths right of the origin and
        /// 0.2 cell heights above it maps to (1, 0). A point below the origin gives yPos -1 and
        /// returns false. The out values are set even when false is returned.
        /// </summary>
        public bool GetGridLocation(Vector2 screenPos, out int xPos, out int yPos)
        {
            xPos = (int)Math.Floor((screenPos.X - mGameGridOrigin.X) / Cell.kWidth);
            yPos = (int)Math.Floor((mGameGridOrigin.Y - screenPos.Y) / Cell.kHeight);
            if (xPos < 0 || xPos >= kGameGridCellsW || yPos < 0 || yPos >= kGameGridCellsH)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the top-left corner of cell (xPos, yPos). X moves right by whole cells, and Y
        /// moves up by yPos + 1 cell heights, so the top edge of row 0 lies one cell above the
        /// origin.
        /// </summary>
        public void GetScreenLocation(int xPos, int yPos, out Vector2 screenPos)
        {
            Vector2 v = new Vector2(Cell.kWidth * xPos, -Cell.kHeight * (yPos + 1));
            screenPos = mGameGridOrigin + v;
        }
        public bool IsValidCellPosition(int xPos, int yPos)
        {
            return xPos >= 0 && yPos >= 0 && xPos < kGameGridCellsW && yPos < kGameGridCellsH;
        }
        /// <summary>
        /// Fills a 9-slot array with the 3x3 block around (xPos, yPos) in CellLocations order.
        /// Array row 0 is the grid row above, so slot 0 is north-west and slot 4 is the centre.
        /// Slots outside the grid stay null; at (0, 0), slots 0, 3, 6, 7 and 8 are null.
        /// </summary>
        public void GatherCells(int xPos, int yPos, out Cell[] cells)
        {
            cells = new Cell[9];
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    int cellIndex = y * 3 + x;
                    int cellX = x + xPos - 1;
                    int cellY = (2 - y) + yPos - 1;
                    if (IsValidCellPosition(cellX, cellY) == true)
                    {
                        cells[cellIndex] = mCells[cellX, cellY];
                    }
                }
            }
        }
        /// <summary>
        /// Flattens the surfaces of the given cells, skipping null cells and null entries, then
        /// appends the three boundary surfaces last. The result is never empty once LoadContent has
        /// run.
        /// </summary>
        public void GatherSurfaces(Cell[] cells, out Surface[] surfaces)
        {
            // Gather up all the surfaces.
            List<Surface> surfaceList = new List<Surface>();
            foreach (Cell cell in cells)
            {
                if (cell != null)
                {
                    Surface[] cellSurfaces = cell.Surfaces;
                    foreach (Surface surface in cellSurfaces)
                    {
                        if (surface != null)
                        {
                            surfaceList.Add(surface);
                        }
                    }
                }
            }
            surfaceList.InsertRange(surfaceList.Count, mGameBoundary);

            surfaces = surfaceList.ToArray();
        }
        /// <summary>
        /// Surfaces near a grid position: those of the 3x3 neighbourhood plus the boundary.
        /// Off-grid positions are accepted and simply yield fewer or no cell surfaces.
        /// </summary>
        public void GatherSurfaces(int xPos, int yPos, out Surface[] surfaces)
        {
            Cell[] cells;
            GatherCells(xPos, yPos, out cells);

            GatherSurfaces(cells, out surfaces);
        }
        /// <summary>
        /// Returns the four edge neighbours in a fixed order: north, south, west, east at indices 0
        /// to 3. Any neighbour outside the grid is null, and north is yPos + 1 because rows count
        /// upward.
        /// </summary>
        public void GatherConnectedCells(int xPos, int yPos, out Cell[] cells)
        {
            cells = new Cell[4];

            // North
            if (IsValidCellPosition(xPos, yPos + 1))
            {
                cells[0] = mCells[xPos, yPos + 1];
            }

            // South
            if (IsValidCellPosition(xPos, yPos - 1))
            {
                cells[1] = mCells[xPos, yPos - 1];
            }

            // West
            if (IsValidCellPosition(xPos - 1, yPos))
            {
                cells[2] = mCells[xPos - 1, yPos];
            }

            // East
            if (IsValidCellPosition(xPos + 1, yPos))
            {
                cells[3] = mCells[xPos + 1, yPos];
            }
        }
        /// <summary>
        /// A cell's connections depend on its neighbours. After one cell changes, it and each of
        /// its up to four neighbours recompute theirs from fresh neighbour arrays.
        /// </summary>
        public void UpdateCellConnections(int xPos, int yPos)
        {
            Cell[] cells;
            GatherConnectedCells(xPos, yPos, out cells);
            mCells[xPos, yPos].UpdateConnections(cells);

            // North
            if (IsValidCellPosition(xPos, yPos + 1))
            {
                GatherConnectedCells(xPos, yPos + 1, out cells);
                mCells[xPos, yPos + 1].UpdateConnections(cells);
            }

            // South
            if (IsValidCellPosition(xPos, yPos - 1))
            {
                GatherConnectedCells(xPos, yPos - 1, out cells);
                mCells[xPos, yPos - 1].UpdateConnections(cells);
            }

            // West
            if (IsValidCellPosition(xPos - 1, yPos))
            {
                GatherConnectedCells(xPos - 1, yPos, out cells);
                mCells[xPos - 1, yPos].UpdateConnections(cells);
            }

            // East
            if (IsValidCellPosition(xPos + 1, yPos))
            {
                GatherConnectedCells(xPos + 1, yPos, out cells);
                mCells[xPos + 1, yPos].UpdateConnections(cells);
            }
        }
        /// <summary>
        /// Debug entries are drawn and aged in Draw, and strings beyond the newest ten are dropped
        /// there.
        /// </summary>
        public void AddDebugString(string str)
        {
            mDebugStrings.Add(new DisplayItem<string>(str));
        }
        public void AddDebugSurface(Surface surface)
        {
            mDebugSurfaces.Add(new DisplayItem<Surface>(surface));
        }
        public void AddDebugLine(Vector2 p0, Vector2 p1)
        {
            mDebugLines.Add(new DisplayItem<Line>(new Line(p0, p1)));
        }
        /// <summary>
        /// Adds the entity's current score to the level total and queues a floating label for one
        /// second. The label keeps the amount as it was at this call.
        /// </summary>
        public void ScorePea(Entity entity)
        {
            long score = entity.Score;
            mScore += score;
            mScoredPeas.Add(new DisplayItem<ScoredPea>(new ScoredPea(entity, score)));
        }
        /// <summary>
        /// Returns null when the group is missing; a missing setting name is left to the Settings
        /// indexer. LoadContent calls a method on the result directly, so the key it asks for must
        /// exist in tuning.ini.
        /// </summary>
        public Setting GetSetting(string group, string setting)
        {
            SettingsGroup sgroup = mConfig.SettingGroups[group];
            if (sgroup == null)
            {
                return null;
            }
            return sgroup.Settings[setting];
        }
        /// <summary>
        /// Writes the grid to game-&lt;short level name&gt;.sav in the title folder, replacing any
        /// earlier file. Cells are flattened row by row from the bottom with index = y * 10 + x, so
        /// (3, 2) lands at 23. Only the cells and a timestamp are written, not score, time or peas.
        /// Exceptions are caught and discarded, and the stream is closed in finally.
        /// </summary>
        private void DoSaveGame()
        {
            FileStream stream = null;
            try
            {
                // Check local storage.
                string levelShortName = mMissions.CurrentShortLevelName;
                string fileName = Path.Combine(StorageContainer.TitleLocation, "game-" + levelShortName + ".sav");
                stream = File.Open(fileName, FileMode.Create, FileAccess.Write);

                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(SaveGameData));

                SaveGameData saveData = new SaveGameData();
                saveData.CreationDate = DateTime.Now;
                saveData.Cells = new Cell[kGameGridCellsW * kGameGridCellsH];
                int index = 0;
                for (int y = 0; y < kGameGridCellsH; y++)
                {
                    for (int x = 0; x < kGameGridCellsW; x++)
                    {
                        saveData.Cells[index++] = mCells[x, y];
                    }
                }
                xmlSer.Serialize(stream, saveData);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Reads the current level's save back in the same flattened order as DoSaveGame. Every
        /// cell then gets PostLoad with this game before connections are rebuilt. Exceptions are
        /// caught and discarded, and the stream is closed in finally.
        /// </summary>
        private void DoLoadGame()
        {
            FileStream stream = null;
            try
            {
                // Check local storage.
                string levelShortName = mMissions.CurrentShortLevelName;
                string fileName = Path.Combine(StorageContainer.TitleLocation, "game-" + levelShortName + ".sav");
                stream = File.Open(fileName, FileMode.Open, FileAccess.Read);

                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(SaveGameData));

                SaveGameData saveData = (SaveGameData)xmlSer.Deserialize(stream);
                
                int index = 0;
                for (int y = 0; y < kGameGridCellsH; y++)
                {
                    for (int x = 0; x < kGameGridCellsW; x++)
                    {
                        mCells[x, y] = saveData.Cells[index];
                        index++;
                    }
                }

                foreach (Cell cell in mCells)
                {
                    cell.PostLoad(this);
                }

                // Connections are rebuilt only after all cells are in place, because each call
                // reads the neighbouring cells.
                for (int y = 0; y < kGameGridCellsH; y++)
                {
                    for (int x = 0; x < kGameGridCellsW; x++)
                    {
                        UpdateCellConnections(x, y);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Restarts the current mission level: a new empty grid, no entities, zero score, spawn
        /// count and clock, and no floating labels. Setting mIsGamePlaying lets the end-of-level
        /// flow run again. The tool selection, clouds and debug entries are kept.
        /// </summary>
        private void ResetLevel()
        {
            // Reset Cells.
            mCells = new Cell[kGameGridCellsW, kGameGridCellsH];
            for (int y = 0; y < kGameGridCellsH; y++)
            {
                for (int x = 0; x < kGameGridCellsW; x++)
                {
                    Vector2 screenPos;
                    GetScreenLocation(x, y, out screenPos);

                    mCells[x, y] = new Cell(screenPos);
                }
            }
            // Clear Entities.
            mEntities.Clear();
            // Reset game parameters.
            mIsGamePlaying = true;
            mScore = 0;
            mPeasSpawned = 0;
            mTotalElapsedSeconds = 0f;
            mScoredPeas.Clear();
        }
        /// <summary>
        /// Asks Missions to move on and resets the level only when that succeeds, so the new
        /// level's limits apply when the counters restart. If it fails, nothing changes and the
        /// game stays over, so Update calls this again on the next frame.
        /// </summary>
        private void ProceedToNextLevel()
        {
            bool success = mMissions.ProceedToNextLevel();
            if (success == false)
            {
                return;
            }
            
            // The new level is loaded. Now reset all the other parameters.
            ResetLevel();
        }
        /// <summary>
        /// Draws back to front in separate batches: background, clouds and plate, cell layers,
        /// entity layers, score labels, toolbox, placement preview, HUD, UI screens, debug overlays
        /// and finally the cursor. Timed display items age here with each frame's time, so they
        /// expire by drawn time.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The mouse is read directly here for the preview, the cursor and surface debugging.
            MouseState mouseState = Mouse.GetState();
            Vector2 mousePos = new Vector2(mouseState.X, mouseState.Y);

            this.mGraphics.GraphicsDevice.Clear(Color.Black);
            // Blending is off for the background, since nothing behind it needs to show.
            mSpriteBatch.Begin(SpriteBlendMode.None);

            // Draw background
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.BACKGROUND], mBackgroundPosition, Color.White);

            mSpriteBatch.End();

            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            foreach (Cloud c in mClouds)
            {
                mSpriteBatch.Draw(c.mTexture, c.mPosition, Color.White);
            }
            // Draw plate
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.PLATE], mPlatePosition, Color.White);

            mSpriteBatch.End();

            // Draw cells
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Layer 0 is drawn for every cell, then layer 1, so all shadows lie under all block
            // bodies. A layer is skipped for an asset that lacks it or has no texture there.
            for (int layer = 0; layer < 2; layer++)
            {
                foreach (Cell cell in mCells)
                {
                    // Make sure there's something to draw.
                    if (cell.Asset == null)
                    {
                        continue;
                    }
                    if (layer >= cell.Asset.mTextures.Length || cell.Asset.mTextures[layer] == null || cell.Asset.mTextures[layer].texture == null)
                    {
                        continue;
                    }
                    mSpriteBatch.Draw(cell.Asset.mTextures[layer].texture, cell.ScreenPos + cell.Asset.mTextures[layer].offset, Color.White);
                }
            }
            mSpriteBatch.End();

            // Draw entities.
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Entities use the same two-pass order, so every pea shadow is drawn before any pea
            // body.
            for (int layer = 0; layer < 2; layer++)
            {
                foreach (Entity e in mEntities)
                {
                    e.Display(mSpriteBatch, layer);
                }
            }
            mSpriteBatch.End();

            // Draw scored peas.
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            {
                // Walks backward so RemoveAt does not skip items, and a label is still drawn on
                // the frame it expires. The format groups thousands, so 1234567 shows as 1,234,567
                // and 0 as 0.
                for (int i = mScoredPeas.Count - 1; i >= 0; i--)
                {
                    DisplayItem<ScoredPea> dItem = mScoredPeas[i];
                    ScoredPea e = dItem.Item;
                    mSpriteBatch.DrawString(mFontRegular, e.Score.ToString("#,#,#,#,0"), e.Position, Color.Blue);
                    dItem.Age += deltaTime;
                    if (dItem.Age >= 1.0f)
                    {
                        mScoredPeas.RemoveAt(i);
                    }
                }
                mSpriteBatch.End();
            }

            // Draw foreground.
            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Draw toolbox.
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOLBOX], mToolboxPosition, Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_NORMAL],  mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_NORMAL],    Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_GEL],     mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_GEL],       Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_L],  mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_L],    Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_R],  mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_R],    Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TL], mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TL],   Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_BLOCK_RAMP_TR], mToolboxButtonPositions[(int)ToolboxButtons.PLACE_BLOCK_RAMP_TR],   Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_SPRING],        mToolboxButtonPositions[(int)ToolboxButtons.PLACE_SPRING],          Color.White);
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_DELETE],        mToolboxButtonPositions[(int)ToolboxButtons.DELETE],                 Color.White);
            // The highlight is drawn over the selected button using the centring offset from
            // LoadContent.
            mSpriteBatch.Draw(mAssetTextures[(int)Textures.TOOL_SELECTED],      mToolSelectionOffset + mToolboxButtonPositions[(int)mSelectedButton],Color.White);

            mSpriteBatch.End();

            // Draw position tool.
            if (IsGameOver == false)
            {
                // Shows the selected piece over the hovered cell. The preview is hidden for the
                // delete tool, off the grid and once the game is over.
                if (mSelectedButton != ToolboxButtons.DELETE)
                {
                    int xPos, yPos;
                    if (GetGridLocation(mousePos, out xPos, out yPos) == true)
                    {
                        Vector2 screenPos;
                        GetScreenLocation(xPos, yPos, out screenPos);
                        Textures placeTexture = Textures.PLACE_BLOCK_NORMAL;

                        if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_NORMAL)
                        {
                            placeTexture = Textures.PLACE_BLOCK_NORMAL;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_GEL)
                        {
                            placeTexture = Textures.PLACE_BLOCK_GEL;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_L)
                        {
                            placeTexture = Textures.PLACE_BLOCK_RAMP_L;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_R)
                        {
                            placeTexture = Textures.PLACE_BLOCK_RAMP_R;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_TL)
                        {
                            placeTexture = Textures.PLACE_BLOCK_RAMP_TL;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_BLOCK_RAMP_TR)
                        {
                            placeTexture = Textures.PLACE_BLOCK_RAMP_TR;
                        }
                        else if (mSelectedButton == ToolboxButtons.PLACE_SPRING)
                        {
                            placeTexture = Textures.PLACE_SPRING;
                        }
                        mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                        mSpriteBatch.Draw(mAssetTextures[(int)placeTexture], screenPos, Color.White);
                        mSpriteBatch.End();
                    }
                }
            }

            mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Draw Level Name.
            Vector2 v0 = new Vector2(10, 30);
            mSpriteBatch.DrawString(mFontSmall, mMissions.CurrentLevelName, v0, Color.Gray);

            // Draw Score.
            {
                Vector2 ssPos = new Vector2(10, 9);
                mSpriteBatch.Draw(mAssetTextures[(int)Textures.ICON_HAPPY_POINTS], ssPos, Color.White);

                Vector2 pos = new Vector2(ssPos.X + mAssetTextures[(int)Textures.ICON_HAPPY_POINTS].Width + 5, 2);

                string str = mScore.ToString("#,#,#,#,0");
                mSpriteBatch.DrawString(mFontLarge, str, pos, Color.Green);
                string limit;

                // The target score is abbreviated. 2,500,000,000 shows as 2B and 1,500,000 as 1M,
                // because integer division drops the remainder; anything smaller gets thousands
                // separators, such as 25,000.
                if (ScoreLimit >= 1000000000)
                {
                    long num = ScoreLimit / 1000000000;
                    limit = num.ToString() + "B";
                }
                else if (ScoreLimit >= 1000000)
                {
                    long num = ScoreLimit / 1000000;
                    limit = num.ToString() + "M";
                }
                else
                {
                    limit = ScoreLimit.ToString("#,#,#,0");
                }

                // The target text is placed 10 pixels after the measured width of the score, so
                // the two never overlap.
                Vector2 strSize = this.mFontLarge.MeasureString(str);
                Vector2 offset = new Vector2(strSize.X + 10, 0);
                Vector2 pos2 = pos + offset;
                mSpriteBatch.DrawString(mFontLarge, "(" + limit + ")", pos2, Color.Blue);
                
                // Peas spawned.
                Vector2 ssPos2 = new Vector2(535, 9);
                mSpriteBatch.Draw(mAssetTextures[(int)Textures.ICON_LIVES], ssPos2, Color.White);

                Vector2 pos3 = new Vector2(ssPos2.X + mAssetTextures[(int)Textures.ICON_LIVES].Width + 5, pos2.Y);
                mSpriteBatch.DrawString(mFontLarge, PeasSpawned + "/" + mMissions.CurrentPeaLimit, pos3, Color.Green);

                // The clock is blue with more than a minute left and orange-red in the last
                // minute. After a win the final time stays visible in green, and after a loss the
                // clock is replaced by a red Game Over.
                Color clr;
                bool showTime;
                if (IsGameOver == true)
                {
                    GameEnd reason = GameEndReason;
                    if (reason == GameEnd.WON_POINTS)
                    {
                        showTime = true;
                        clr = Color.Green;
                    }
                    else
                    {
                        showTime = false;
                        clr = Color.Red;
                    }
                }
                else
                {
                    showTime = true;
                    if (SecondsRemaining > 60)
                    {
                        clr = Color.Blue;
                    }
                    else
                    {
                        clr = Color.OrangeRed;
                    }
                }

                // Time.
                if (showTime == true)
                {
                    Vector2 ssPos3 = new Vector2(685, 9);
                    mSpriteBatch.Draw(mAssetTextures[(int)Textures.ICON_TIME], ssPos3, Color.White);
                    // Minutes and seconds are shown with two digits each, so 125 seconds left
                    // shows as 02:05.
                    int min = SecondsRemaining / 60;
                    int sec = SecondsRemaining % 60;
                    String str2 = min.ToString("0#") + ":" + sec.ToString("0#");
                    Vector2 pos4 = new Vector2(710, 2);
                    mSpriteBatch.DrawString(mFontLarge, str2, pos4, clr);
                }
                else
                {
                    Vector2 pos5 = new Vector2(640, 2);
                    mSpriteBatch.DrawString(mFontLarge, "Game Over", pos5, clr);
                }
            }

            mSpriteBatch.End();

            // Display UI
            mUIManager.Display(mSpriteBatch, mPrimitiveBatch, mFontRegular);

            // Display debug surfaces.
            if (mEnableDebugSurfaces == true)
            {
                // Each surface adds three line segments: the edge itself in green and a 20-pixel
                // normal tick at each end.
                mPrimitiveBatch.Begin(PrimitiveType.LineList);

                if (mEnableAllSurfaceDebugging)
                {
                    // The return value is ignored. GatherCells nulls any slot outside the grid, so
                    // with the mouse off the grid only the boundary surfaces are drawn.
                    int xPos, yPos;
                    GetGridLocation(mousePos, out xPos, out yPos);
                    Surface[] surfaces;
                    GatherSurfaces(xPos, yPos, out surfaces);
                    foreach (Surface surface in surfaces)
                    {
                        mPrimitiveBatch.AddVertex(surface.V0,    Color.LightGreen);
                        mPrimitiveBatch.AddVertex(surface.V1,    Color.LightGreen);
                        mPrimitiveBatch.AddVertex(surface.V0,    Color.Red);
                        mPrimitiveBatch.AddVertex(surface.V0 +  (surface.Normal * 20.0f), Color.Blue);
                        mPrimitiveBatch.AddVertex(surface.V1,    Color.Red);
                        mPrimitiveBatch.AddVertex(surface.V1 +  (surface.Normal * 20.0f), Color.Blue);
                    }
                }
                for (int i = mDebugSurfaces.Count - 1; i >= 0; i--)
                {
                    DisplayItem<Surface> dItem = mDebugSurfaces[i];

                    Surface surface = dItem.Item;
                    mPrimitiveBatch.AddVertex(surface.V0,   Color.LightGreen);
                    mPrimitiveBatch.AddVertex(surface.V1,   Color.LightGreen);
                    mPrimitiveBatch.AddVertex(surface.V0,   Color.Red);
                    mPrimitiveBatch.AddVertex(surface.V0 +  (surface.Normal * 20.0f), Color.Blue);
                    mPrimitiveBatch.AddVertex(surface.V1,   Color.Red);
                    mPrimitiveBatch.AddVertex(surface.V1 +  (surface.Normal * 20.0f), Color.Blue);

                    dItem.Age += deltaTime;
                    if (dItem.Age >= 1.0f)
                    {
                        mDebugSurfaces.RemoveAt(i);
                    }
                }

                mPrimitiveBatch.End();
            }

            // Debug lines are drawn whatever the debug flags say.
            mPrimitiveBatch.Begin(PrimitiveType.LineList);
            for (int i = mDebugLines.Count - 1; i >= 0; i--)
            {
                DisplayItem<Line> dItem = mDebugLines[i];
                Line line = dItem.Item;
                mPrimitiveBatch.AddVertex(line.P0, Color.Blue);
                mPrimitiveBatch.AddVertex(line.P1, Color.LightSkyBlue);

                dItem.Age += deltaTime;
                if (dItem.Age >= 1.0f)
                {
                    mDebugLines.RemoveAt(i);
                }
            }
            mPrimitiveBatch.End();

            // Display any debug strings.
            if (mEnableDebugText == true)
            {
                // Keeps only the ten newest strings, then lists them newest first, 20 pixels
                // apart.
                if (mDebugStrings.Count > 10)
                {
                    mDebugStrings.RemoveRange(0, mDebugStrings.Count - 10);
                }
                mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                Vector2 startPos = new Vector2(10, 20);
                for (int i = mDebugStrings.Count - 1; i >= 0; i--)
                {
                    DisplayItem<string> dItem = mDebugStrings[i];
                    mSpriteBatch.DrawString(mFontPlain, dItem.Item, startPos, Color.Black);
                    startPos.Y += 20;

                    dItem.Age += deltaTime;
                    if (dItem.Age >= 1.0f)
                    {
                        mDebugStrings.RemoveAt(i);
                    }
                }
                mSpriteBatch.End();
            }

            // Draw Mouse LAST. This ensures it won't be covered by any UI elements.

            if (mousePos.X >= 0 && mousePos.Y >= 0)
            {
                // The cursor is drawn last, and only while the mouse is inside the viewport. The
                // delete tool swaps its image.
                if (mousePos.X < this.mGraphics.GraphicsDevice.Viewport.Width && mousePos.Y < this.mGraphics.GraphicsDevice.Viewport.Height)
                {
                    Textures cursor = (mSelectedButton != ToolboxButtons.DELETE) ? Textures.CURSOR_NORMAL : Textures.CURSOR_DELETE;
                    mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                    mSpriteBatch.Draw(mAssetTextures[(int)cursor], mousePos, Color.White);
                    mSpriteBatch.End();
                }
            }

            base.Draw(gameTime);
        }
        #endregion
    }
}
