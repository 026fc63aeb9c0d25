/*
 * Stand-in for the EasyConfig library, which no registry serves: the members that the game calls,
 * with the INI parsing handed on to ini-parser-netstandard. A missing group or setting gives null.
 */
using System.Collections.Generic;
using System.Globalization;
using IniParser;
using IniParser.Model;

namespace EasyConfig
{
    public class ConfigFile
    {
        private Named<SettingsGroup> mSettingGroups = new Named<SettingsGroup>();

        public ConfigFile(string path)
        {
            IniData data = new FileIniDataParser().ReadFile(path);
            foreach (SectionData section in data.Sections)
            {
                mSettingGroups.Add(section.SectionName, new SettingsGroup(section.Keys));
            }
        }

        public Named<SettingsGroup> SettingGroups
        {
            get { return mSettingGroups; }
        }
    }

    public class SettingsGroup
    {
        private Named<Setting> mSettings = new Named<Setting>();

        public SettingsGroup(KeyDataCollection keys)
        {
            foreach (KeyData key in keys)
            {
                mSettings.Add(key.KeyName, new Setting(key.Value));
            }
        }

        public Named<Setting> Settings
        {
            get { return mSettings; }
        }
    }

    public class Setting
    {
        private string mValue;

        public Setting(string value)
        {
            mValue = value;
        }

        public float GetValueAsFloat()
        {
            return float.Parse(mValue, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Looks entries up by name, giving null for a name it doesn't hold.
    /// </summary>
    public class Named<T> : Dictionary<string, T> where T : class
    {
        public new T this[string name]
        {
            get { T value; return TryGetValue(name, out value) ? value : null; }
        }
    }
}
