/*
 * Plays whole missions through TestGame and checks what follows their end, then tests HighScores
 * and Missions directly. Win builds a row of blocks and drops a pea, stepping frames until the
 * game is over; several tests call it. Tests that touch the high scores call TestGame.ClearSaves
 * first, since NewScore saves on each call and the tables outlive a game. The test that saves
 * missions puts back the shipped file's text once it has read the saved copy.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using PlayWithYourPeas.Input;
using Xunit;

namespace PlayWithYourPeas.Tests
{
    /// <summary>
    /// The end of a mission, the high-score tables and the campaign of missions.
    /// </summary>
    public class CampaignTests
    {
        /// <summary>
        /// Reaches the first mission's target with a pea bouncing on gel, and runs the frame that
        /// ends the mission.
        /// </summary>
        static void Win(TestGame game)
        {
            // Builds a block in each cell from (0, 0) to (9, 0), a full row for the pea dropped
            // next to bounce on.
            for (int x = 0; x < 10; x++)
            {
                game.Build(1, x, 0);
            }
            game.Drop(3, 3);
            // Stops on the first frame the game is over; the 600-frame cap keeps a run that never
            // wins from looping forever, and the assert below then fails.
            for (int i = 0; i < 600 && !game.IsGameOver; i++)
            {
                game.Frames(1);
            }
            Assert.Equal(PeasGame.GameEnd.WON_POINTS, game.GameEndReason);
            game.Frames(1);
        }

        static Missions LoadMissions()
        {
            Missions missions = new Missions();
            missions.Load();
            return missions;
        }

        [Fact]
        public void AWinThatMakesTheTableAsksForANameAndGoesOnToTheNextMission()
        {
            // With empty tables any win makes the table, so Ann lands in row 1 and row 2 stays
            // blank.
            TestGame.ClearSaves();
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                Win(game);
                Assert.True(game.UIManager.IsShown("scnNewHighScore"));

                // An empty name keeps the screen open.
                game.ClickWidget("scnNewHighScore", "btnContinue");
                Assert.True(game.UIManager.IsShown("scnNewHighScore"));

                game.ClickWidget("scnNewHighScore", "txtName");
                game.Type("Ann");
                game.ClickWidget("scnNewHighScore", "btnContinue");
                Assert.False(game.UIManager.IsShown("scnNewHighScore"));
                Assert.True(game.UIManager.IsShown("scnHighScoreTable"));
                Assert.Equal("Pea Academy: Mission 01", game.LabelText("scnHighScoreTable", "lblTitle"));
                Assert.Equal("Ann", game.LabelText("scnHighScoreTable", "lblName1"));
                // Minutes and seconds take two digits each, so this expects a win in under ten
                // seconds: with 7 seconds used, 7 / 60 gives 00 and 7 % 60 gives 07, for 00:07.
                Assert.Equal("00:0" + (game.TimeLimit - game.SecondsRemaining), game.LabelText("scnHighScoreTable", "lblTime1"));
                Assert.Equal("", game.LabelText("scnHighScoreTable", "lblName2"));

                // Enter on Continue goes on to the next mission, started afresh.
                game.Key((byte)SpecialKeys.ENTER);
                game.Frames(1);
                Assert.False(game.UIManager.IsShown("scnHighScoreTable"));
                Assert.Equal("Pea Academy: Mission 02", game.LevelName);
                // The new mission clears the score, the peas and the blocks Win built, such as the
                // one at cell 3, 0.
                Assert.Equal(0, game.Score);
                Assert.Empty(game.Entities);
                Assert.Null(game.Cells[3, 0].Asset);
                Assert.False(game.IsGameOver);
            }

            // The tables outlive a restart.
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                // Running the clock out loses this second game, and a loss asks for no name, so
                // the table shown holds what the first game saved.
                game.Frames(1, game.TimeLimit);
                game.Frames(1);
                Assert.True(game.UIManager.IsShown("scnHighScoreTable"));
                Assert.Equal("Ann", game.LabelText("scnHighScoreTable", "lblName1"));
            }
        }

        [Fact]
        public void AWinTooSlowForTheTableShowsItAtOnce()
        {
            TestGame.ClearSaves();
            HighScores highScores = new HighScores();
            for (int i = 0; i < 5; i++)
            {
                // A fresh Missions starts at the first mission, so five scores of time 0 fill its
                // table; IsHighScore then needs a time below 0. Each NewScore saves, so the game
                // below sees all five.
                highScores.NewScore(LoadMissions(), new HighScores.Score("Fast", 0, DateTime.Now));
            }

            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                Win(game);
                Assert.False(game.UIManager.IsShown("scnNewHighScore"));
                Assert.True(game.UIManager.IsShown("scnHighScoreTable"));
                Assert.Equal("Fast", game.LabelText("scnHighScoreTable", "lblName5"));
            }
        }

        [Fact]
        public void ALostMissionShowsTheTableAndIsPlayedAgain()
        {
            TestGame.ClearSaves();
            using (TestGame game = new TestGame())
            {
                game.ChooseEpisode(1);
                // One block and no pea, so the clock runs out short of the target.
                game.Build(0, 3, 0);
                game.Frames(1, game.TimeLimit);
                Assert.Equal(PeasGame.GameEnd.LOST_TIME, game.GameEndReason);
                game.Frames(1);
                Assert.False(game.UIManager.IsShown("scnNewHighScore"));
                Assert.True(game.UIManager.IsShown("scnHighScoreTable"));

                game.ClickWidget("scnHighScoreTable", "btnContinue");
                game.Frames(1);
                Assert.Equal("Pea Academy: Mission 01", game.LevelName);
                Assert.Equal(game.TimeLimit, game.SecondsRemaining);
                Assert.Null(game.Cells[3, 0].Asset);

                // Every pea spent, and the last of them dead, loses too.
                for (int x = 0; x < 10; x++)
                {
                    game.Drop(x, 9);
                }
                game.Frames(30);
                Assert.False(game.IsGameOver);
                game.Frames(120);
                Assert.Equal(PeasGame.GameEnd.LOST_PEAS_DEAD, game.GameEndReason);
                game.Frames(1);
                Assert.True(game.UIManager.IsShown("scnHighScoreTable"));
            }
        }

        [Fact]
        public void TheTablesKeepTheFiveBestTimesOfEachMission()
        {
            TestGame.ClearSaves();
            Missions missions = LoadMissions();
            HighScores highScores = new HighScores();
            // A mission with no table gets an empty one from GetTable, and a table under five
            // scores takes any time.
            Assert.True(highScores.IsHighScore(missions, 500));

            // Given out of order, NewScore inserts each before the first slower time, leaving 10,
            // 20, 30, 40, 50.
            foreach (int time in new[] { 40, 10, 50, 20, 30 })
            {
                highScores.NewScore(missions, new HighScores.Score("T" + time, time, DateTime.Now));
            }
            // With five scores the worst, 50, decides: 49 beats it, and 50, not being less,
            // doesn't.
            Assert.True(highScores.IsHighScore(missions, 49));
            Assert.False(highScores.IsHighScore(missions, 50));

            // A tie goes after the times it ties with, and the sixth best drops out.
            highScores.NewScore(missions, new HighScores.Score("Tie", 20, DateTime.Now));
            // For the tie, FindIndex stops at 30, index 2, so Tie sits after T20, and the sixth
            // entry, T50, is cut. Loading replaces the tables in memory, so the checks below see
            // what Save wrote.
            highScores.Load();
            UI.Manager ui = new UI.Manager();
            ui.Load();
            highScores.UpdateUI(missions, ui);
            UI.Screen table = ui.FindScreen("scnHighScoreTable");
            string[] expected = { "T10", "T20", "Tie", "T30", "T40" };
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(expected[i], ((UI.Widgets.Label)table.FindWidget("lblName" + (i + 1))).Text);
            }
            // 40 seconds: 40 / 60 is 0 and 40 % 60 is 40, giving 00:40.
            Assert.Equal("00:40", ((UI.Widgets.Label)table.FindWidget("lblTime5")).Text);

            // The next mission has a table of its own.
            missions.ProceedToNextLevel();
            // Tables are keyed by the short level name, so after moving on GetTable starts an
            // empty one.
            Assert.True(highScores.IsHighScore(missions, 500));
        }

        [Fact]
        public void MissionsStepThroughTheEpisodesAndStopAtTheLast()
        {
            Missions missions = LoadMissions();
            Assert.Equal(3, missions.Episodes.Length);
            Assert.Equal("Pea Academy: Mission 01", missions.CurrentLevelName);
            Assert.Equal("E1M01", missions.CurrentShortLevelName);

            // Episode one holds three missions, E1M01 to E1M03, so the third step crosses into the
            // next episode.
            Assert.True(missions.ProceedToNextLevel());
            Assert.True(missions.ProceedToNextLevel());
            Assert.Equal("E1M03", missions.CurrentShortLevelName);
            Assert.True(missions.ProceedToNextLevel());
            Assert.Equal("Bouncy Castle: Mission 01", missions.CurrentLevelName);
            Assert.True(missions.CurrentTargetScore > missions.GetTargetScore(0, 2));

            // Episodes count from 0, so 2 is the last of the three; its missions end at E3M03, and
            // stepping past that returns false and stays there.
            missions.CurrentEpisode = 2;
            Assert.True(missions.ProceedToNextLevel());
            Assert.True(missions.ProceedToNextLevel());
            Assert.False(missions.ProceedToNextLevel());
            Assert.Equal("E3M03", missions.CurrentShortLevelName);
        }

        [Fact]
        public void MissionsSaveWritesWhatLoadReads()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Content/missions.xml");
            string shipped = File.ReadAllText(path);
            Missions missions = LoadMissions();
            missions.Episodes[2].AddLevel(9000, 360, 8, 25);
            missions.Save();
            Missions.Episode[] saved = missions.Episodes;
            Missions.Episode[] loaded = LoadMissions().Episodes;
            // The shipped file is put back before any assert, so a failing check doesn't leave the
            // added level in it.
            File.WriteAllText(path, shipped);

            // The last episode had three missions, so four shows the added level was saved and
            // read back.
            Assert.Equal(4, loaded[2].Levels.Length);

            Assert.Equal(saved.Length, loaded.Length);
            for (int e = 0; e < saved.Length; e++)
            {
                Assert.Equal(saved[e].Name, loaded[e].Name);
                Assert.Equal(saved[e].Levels.Length, loaded[e].Levels.Length);
                for (int l = 0; l < saved[e].Levels.Length; l++)
                {
                    Missions.Episode.Level a = saved[e].Levels[l], b = loaded[e].Levels[l];
                    Assert.Equal((a.TargetScore, a.TimeLimit, a.PeaSpawnHeight, a.PeaLimit), (b.TargetScore, b.TimeLimit, b.PeaSpawnHeight, b.PeaLimit));
                }
            }
        }
    }
}
