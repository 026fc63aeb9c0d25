using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlayWithYourPeas.Input;
using PlayWithYourPeas.UI.Widgets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayWithYourPeas.Tests
{
    /// <summary>
    /// The game as it runs, with a way in for what a player gives it: the events that Update takes
    /// from the input manager are handed in here instead, to the screens and then to the game.
    /// </summary>
    class TestGame : PeasGame
    {
        public TestGame()
        {
            RunOneFrame();
        }

        /// <summary>
        /// Removes the high scores and saved layouts that earlier runs left beside the game.
        /// </summary>
        public static void ClearSaves()
        {
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.*"))
            {
                if (file.EndsWith("highscores.xml") || file.EndsWith(".sav"))
                {
                    File.Delete(file);
                }
            }
        }

        public UI.Manager UIManager
        {
            get { return (UI.Manager)Private("mUIManager"); }
        }

        public object Private(string field)
        {
            return typeof(PeasGame).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        /// <summary>
        /// Runs frames of a 60th of a second, or of the given length.
        /// </summary>
        public void Frames(int count, float seconds = 1.0f / 60.0f)
        {
            for (int i = 0; i < count; i++)
            {
                Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
            }
        }

        /// <summary>
        /// Hands the events to the screens, and what they leave to the game, as Update does.
        /// </summary>
        public void Input(params Event[] events)
        {
            List<Event> bufferedEvents;
            UIManager.Update(0, new List<Event>(events), out bufferedEvents);
            if (!UIManager.IsShown("scnStartGame") && !IsGameOver)
            {
                UpdateMouseInput(bufferedEvents);
                UpdateKeyboardInput(bufferedEvents);
            }
        }

        public void Click(Vector2 position, MouseButtons button = MouseButtons.LEFT)
        {
            Input(new MouseDownEvent(position, button), new MouseUpEvent(position, button), new MouseClickEvent(position, button));
        }

        public void ClickWidget(string screenName, string widgetName)
        {
            UI.Screen screen = UIManager.FindScreen(screenName);
            Widget widget = screen.FindWidget(widgetName);
            Click(screen.Position + widget.Position + widget.Size / 2);
        }

        /// <summary>
        /// Presses and releases a key, with the given special keys held.
        /// </summary>
        public void Key(byte key, params SpecialKeys[] held)
        {
            bool[] specialKeys = Held(held);
            Input(new KeyDownEvent(key, specialKeys), new KeyUpEvent(key, specialKeys), new KeyPressEvent(key, specialKeys));
        }

        /// <summary>
        /// The special-key states that key events carry, with the given keys down.
        /// </summary>
        public static bool[] Held(params SpecialKeys[] held)
        {
            bool[] specialKeys = new bool[(int)SpecialKeys.Count];
            foreach (SpecialKeys special in held)
            {
                specialKeys[(int)special] = true;
            }
            return specialKeys;
        }

        public void Type(string text)
        {
            foreach (char c in text)
            {
                if (char.IsUpper(c))
                    Key((byte)c, SpecialKeys.LEFT_SHIFT);
                else
                    Key((byte)char.ToUpper(c));
            }
        }

        public void ChooseEpisode(int episode)
        {
            ClickWidget("scnStartGame", "btnEpisode" + episode);
        }

        /// <summary>
        /// Selects the tool (in toolbox order) and clicks the cell with it.
        /// </summary>
        public void Build(int tool, int x, int y)
        {
            Vector2[] tools = (Vector2[])Private("mToolboxButtonPositions");
            Click(tools[tool] + new Vector2(20, 20));
            Click(CellCentre(x, y));
        }

        /// <summary>
        /// Drops a pea at the centre of the cell and gives it back.
        /// </summary>
        public Entity Drop(int x, int y)
        {
            Click(CellCentre(x, y), MouseButtons.RIGHT);
            return Entities[Entities.Count - 1];
        }

        public Vector2 CellCentre(int x, int y)
        {
            Vector2 screenPos;
            GetScreenLocation(x, y, out screenPos);
            return screenPos + new Vector2(Cell.kWidth / 2, Cell.kHeight / 2);
        }

        public string LabelText(string screenName, string labelName)
        {
            return ((Label)UIManager.FindScreen(screenName).FindWidget(labelName)).Text;
        }
    }
}
