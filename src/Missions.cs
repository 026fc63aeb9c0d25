/*
 * Keeps the campaign as an ordered list of episodes, each an ordered list of levels giving a
 * target score, time limit, pea spawn height and pea limit. Load fills the list from the missions
 * XML file and Save writes it back in the same Episode array shape. A current episode and level
 * index pair picks the level the Current properties read, and ProceedToNextLevel moves that pair
 * forward across episode boundaries. Episodes must be loaded before any Current property or name
 * lookup is read, since they all index the list directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PlayWithYourPeas
{
    public class Missions
    {
        #region Classes

        public class Episode
        {
            #region Classes

            /// <summary>
            /// One mission's settings; XmlSerializer reads and writes it through the public fields
            /// and the parameterless constructor.
            /// </summary>
            public class Level
            {
                public long TargetScore;
                public int TimeLimit;
                public int PeaSpawnHeight;
                public int PeaLimit;

                public Level()
                {
                }
                public Level(long targetScore, int timeLimit, int peaSpawnHeight, int peaLimit)
                {
                    TargetScore = targetScore;
                    TimeLimit = timeLimit;
                    PeaSpawnHeight = peaSpawnHeight;
                    PeaLimit = peaLimit;
                }
            }

            #endregion
            #region Class Variables

            public string Name;

            private List<Level> mLevels = new List<Level>(10);

            #endregion
            #region Properties

            /// <summary>
            /// The getter returns a fresh array each time, so editing it leaves the episode
            /// unchanged. The setter appends to the existing levels instead of replacing them, and
            /// deserialization assigns the read levels through it.
            /// </summary>
            public Level[] Levels
            {
                get { return mLevels.ToArray(); }
                set { mLevels.AddRange(value); }
            }

            #endregion
            #region Ctors, Copy Ctor, Dtor

            public Episode()
            {
            }
            public Episode(string name)
            {
                Name = name;
            }

            #endregion
            #region Methods

            public void AddLevel(long targetScore, int timeLimit, int peaSpawnHeight, int peaLimit)
            {
                mLevels.Add(new Level(targetScore, timeLimit, peaSpawnHeight, peaLimit));
            }

            #endregion
        }

        #endregion
        #region Constants

        private const long ONE_K = 1000L;
        private const long ONE_M = 1000000L;
        private const long ONE_B = 1000000000L;
        private const int ONE_MINUTE = 60;

        #endregion
        #region Class Variables

        private List<Episode> mEpisodes = new List<Episode>(3);
        /// <summary>
        /// Zero-based indices of the current episode and of the level within it; the Current
        /// properties read through them.
        /// </summary>
        private int mCurrentEpisode;
        private int mCurrentLevel;

        #endregion
        #region Properties

        public Episode[] Episodes
        {
            get { return mEpisodes.ToArray(); }
        }
        public string CurrentLevelName
        {
            get { return GetLevelName(mCurrentEpisode, mCurrentLevel); }
        }
        public string CurrentShortLevelName
        {
            get { return GetShortLevelName(mCurrentEpisode, mCurrentLevel); }
        }
        public long CurrentTargetScore
        {
            // Each Current property goes through the Levels getter, so every read copies the
            // episode's level array before indexing it.
            get { return mEpisodes[mCurrentEpisode].Levels[mCurrentLevel].TargetScore; }
        }
        public int CurrentTimeLimit
        {
            get { return mEpisodes[mCurrentEpisode].Levels[mCurrentLevel].TimeLimit; }
        }
        public int CurrentPeaSpawnHeight
        {
            get { return mEpisodes[mCurrentEpisode].Levels[mCurrentLevel].PeaSpawnHeight; }
        }
        public int CurrentPeaLimit
        {
            get { return mEpisodes[mCurrentEpisode].Levels[mCurrentLevel].PeaLimit; }
        }
        public int CurrentEpisode
        {
            get { return mCurrentEpisode; }
            // Stores the value as given and leaves the level index unchanged, so the caller must
            // keep the pair in range.
            set { mCurrentEpisode = value; }
        }
        public int CurrentLevel
        {
            get { return mCurrentLevel; }
        }

        #endregion
        #region Methods

        public string GetLevelName(int episode, int level)
        {
            // The level is shown one-based and padded to two digits: level 4 gives "Mission 05"
            // and level 11 gives "Mission 12".
            return mEpisodes[episode].Name + ": Mission " + (level + 1).ToString("0#");
        }
        public string GetShortLevelName(int episode, int level)
        {
            // Both numbers are shown one-based, so episode 1, level 4 gives E2M05.
            return "E" + (episode + 1).ToString() + "M" + (level + 1).ToString("0#");
        }
        public long GetTargetScore(int episode, int level)
        {
            return mEpisodes[episode].Levels[level].TargetScore;
        }
        public bool ProceedToNextLevel()
        {
            // At the last level of the last episode the indices stay put, and false tells the
            // caller the campaign is finished.
            if (mCurrentEpisode == (mEpisodes.Count - 1) &&
                mCurrentLevel == (mEpisodes[mCurrentEpisode].Levels.Length - 1))
            {
                return false;
            }

            mCurrentLevel++;

            // Passing the end of an episode moves to the first level of the next one: with ten
            // levels, episode 0 level 9 becomes episode 1 level 0.
            if (mCurrentLevel >= mEpisodes[mCurrentEpisode].Levels.Length)
            {
                mCurrentEpisode++;
                mCurrentLevel = 0;
            }

            return true;
        }
        public void Load()
        {
            FileStream fileStream = null;
            try
            {
                string path = Path.Combine(StorageContainer.TitleLocation, "Content/missions.xml");
                fileStream = File.Open(path, FileMode.Open, FileAccess.Read);
                XmlSerializer serializer = new XmlSerializer(typeof(Missions.Episode[]));
                Missions.Episode[] episodes = (Missions.Episode[])serializer.Deserialize(fileStream);
                // Appends, so a second Load adds the same episodes again. Any failure, such as a
                // missing file or bad XML, is thrown on to the caller before this line and leaves
                // the list as it was.
                mEpisodes.AddRange(episodes);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }
        public void Save()
        {
            FileStream fileStream = null;
            try
            {
                string path = Path.Combine(StorageContainer.TitleLocation, "Content/missions.xml");
                // FileMode.Create replaces any existing file, and as in Load any error is thrown
                // on to the caller.
                fileStream = File.Open(path, FileMode.Create, FileAccess.Write);
                XmlSerializer serializer = new XmlSerializer(typeof(Missions.Episode[]));
                // Episodes yields a copy of the list, which serializes to the Episode array shape
                // Load expects.
                Missions.Episode[] episodes = Episodes;
                serializer.Serialize(fileStream, episodes);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        #endregion
    }
}
