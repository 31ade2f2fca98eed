// Stands in for BepInEx's ConfigFile: binds entries to a "[Section]" / "Key = Value" file, keeps
// unknown keys as orphans, saves, reloads and reports changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration {
    public class ConfigFile {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private List<ConfigEntryBase> _reloadChanges;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit) {
            ConfigFilePath = configPath;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) {
            // Any T binds here; BepInEx's Bind throws ArgumentException for a type its TOML
            // converter cannot handle.
            var definition = new ConfigDefinition(section, key);
            ConfigEntryBase existing;
            if (_entries.TryGetValue(definition, out existing)) return (ConfigEntry<T>)existing;
            string text;
            object parsed;
            if (OrphanedEntries.TryGetValue(definition, out text)) {
                OrphanedEntries.Remove(definition);
                if (ConfigEntryBase.TryParse(text, typeof(T), out parsed)) defaultValue = (T)parsed;
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries[definition] = entry;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>
        /// SettingChanged is held back until every line is read, and no ConfigReloaded event exists
        /// here; BepInEx raises ConfigReloaded after a reload.
        /// </summary>
        public void Reload() {
            var changed = new List<ConfigEntryBase>();
            _reloadChanges = changed;
            try {
                OrphanedEntries.Clear();
                ConfigEntryBase entry;
                foreach (var pair in Read()) {
                    if (_entries.TryGetValue(pair.Key, out entry)) entry.SetSerializedValue(pair.Value);
                    else OrphanedEntries[pair.Key] = pair.Value;
                }
            } finally {
                _reloadChanges = null;
            }
            foreach (var entry in changed) SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Save() {
            var sections = _entries.Keys.Concat(OrphanedEntries.Keys).Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            var blocks = new List<string>();
            foreach (var section in sections) {
                blocks.Add("[" + section + "]");
                foreach (var entry in _entries.Values.Where(e => e.Definition.Section == section)) {
                    // Only the description goes above each key here; BepInEx's Save also writes
                    // the setting type, the default value and the acceptable values.
                    var lines = entry.Description.Description.Length == 0 ? new string[0]
                        : entry.Description.Description.Split('\n').Select(l => "## " + l.TrimEnd('\r'));
                    blocks.Add(string.Join(Environment.NewLine, lines.Append(entry.Definition.Key + " = " + entry.GetSerializedValue())));
                }
                var orphans = OrphanedEntries.Where(o => o.Key.Section == section).Select(o => o.Key.Key + " = " + o.Value).ToList();
                if (orphans.Count > 0) blocks.Add(string.Join(Environment.NewLine, orphans));
            }
            var folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, string.Join(Environment.NewLine + Environment.NewLine, blocks) + Environment.NewLine);
        }

        internal void OnSettingChanged(ConfigEntryBase entry) {
            if (_reloadChanges != null) {
                if (!_reloadChanges.Contains(entry)) _reloadChanges.Add(entry);
                return;
            }
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet) Save();
        }

        private List<KeyValuePair<ConfigDefinition, string>> Read() {
            var pairs = new List<KeyValuePair<ConfigDefinition, string>>();
            if (!File.Exists(ConfigFilePath)) return pairs;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath)) {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                if (line[0] == '[' && line[line.Length - 1] == ']') {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                pairs.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, line.Substring(0, eq).Trim()), line.Substring(eq + 1).Trim()));
            }
            return pairs;
        }
    }
}
