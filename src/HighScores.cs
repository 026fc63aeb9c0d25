/*
 * Keeps the best five times of each mission, saved beside the game. A score's value is the time
 * used in seconds, so less is better.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using PlayWithYourPeas.UI.Widgets;

namespace PlayWithYourPeas
{
    public class HighScores
    {
        #region Classes

        public class Score
        {
            public string Name;
            public int Time;
            public DateTime Date;

            public Score()
            {
            }
            public Score(string name, int time, DateTime date)
            {
                Name = name;
                Time = time;
                Date = date;
            }
        }

        /// <summary>
        /// One mission's scores, best first; the mission is named by its short name.
        /// </summary>
        public class Table
        {
            [XmlAttribute]
            public string Mission;
            public List<Score> Scores = new List<Score>();
        }

        #endregion
        #region Constants

        private const int kTableSize = 5;
        private const string kFileName = "highscores.xml";

        #endregion
        #region Class Variables

        private List<Table> mTables = new List<Table>();

        #endregion
        #region Methods

        /// <summary>
        /// True when the current mission's table has room, or the time beats its worst.
        /// </summary>
        public bool IsHighScore(Missions missions, int time)
        {
            List<Score> scores = GetTable(missions).Scores;
            return scores.Count < kTableSize || time < scores[scores.Count - 1].Time;
        }

        /// <summary>
        /// Puts the score after every score that is as good, keeps the best five, and saves.
        /// </summary>
        public void NewScore(Missions missions, Score score)
        {
            List<Score> scores = GetTable(missions).Scores;
            int index = scores.FindIndex(s => s.Time > score.Time);
            scores.Insert(index < 0 ? scores.Count : index, score);
            if (scores.Count > kTableSize)
            {
                scores.RemoveRange(kTableSize, scores.Count - kTableSize);
            }
            Save();
        }

        /// <summary>
        /// Reads the saved tables; with no file yet, the tables stay empty.
        /// </summary>
        public void Load()
        {
            string path = Path.Combine(StorageContainer.TitleLocation, kFileName);
            if (!File.Exists(path))
            {
                return;
            }
            using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Table[]));
                mTables = new List<Table>((Table[])serializer.Deserialize(fileStream));
            }
        }

        /// <summary>
        /// Fills the high-score table screen for the current mission; empty rows are blank.
        /// </summary>
        public void UpdateUI(Missions missions, UI.Manager uiManager)
        {
            UI.Screen screen = uiManager.FindScreen("scnHighScoreTable");
            if (screen == null)
            {
                return;
            }

            SetLabel(screen, "lblTitle", missions.CurrentLevelName);
            List<Score> scores = GetTable(missions).Scores;
            for (int i = 0; i < kTableSize; i++)
            {
                bool hasScore = i < scores.Count;
                SetLabel(screen, "lblName" + (i + 1), hasScore ? scores[i].Name : "");
                SetLabel(screen, "lblTime" + (i + 1), hasScore ? (scores[i].Time / 60).ToString("0#") + ":" + (scores[i].Time % 60).ToString("0#") : "");
            }
        }

        private Table GetTable(Missions missions)
        {
            string mission = missions.CurrentShortLevelName;
            Table table = mTables.Find(t => t.Mission == mission);
            if (table == null)
            {
                table = new Table();
                table.Mission = mission;
                mTables.Add(table);
            }
            return table;
        }

        private void Save()
        {
            string path = Path.Combine(StorageContainer.TitleLocation, kFileName);
            using (FileStream fileStream = File.Open(path, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Table[]));
                serializer.Serialize(fileStream, mTables.ToArray());
            }
        }

        private static void SetLabel(UI.Screen screen, string name, string text)
        {
            Label label = screen.FindWidget(name) as Label;
            if (label != null)
            {
                label.Text = text;
            }
        }

        #endregion
    }
}
