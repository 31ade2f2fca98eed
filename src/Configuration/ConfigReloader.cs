/*
 * Reloads the config file when it was edited on disk while the game runs. Tick runs on the game's
 * thread from Plugin.Update and compares the file's write time with the one it saw last; a change
 * reloads the ConfigFile, which raises SettingChanged only for entries whose value really changed.
 * The mod's own saves come back here as a change too, and their reload changes nothing.
 */
using BepInEx.Configuration;
using KydlCore.Common;
using RidingCrop.Core;
using System;
using System.IO;

namespace RidingCrop.Configuration {
    // Watches the plugin's config file and reloads it on the next Tick after it changed.
    internal sealed class ConfigReloader : IDisposable {
        private readonly ConfigFile _config;
        private DateTime _lastWrite;
        private bool _disposed;

        internal ConfigReloader(ConfigFile config) {
            _config = config;
            _lastWrite = WriteTime();
        }

        private DateTime WriteTime() {
            return File.Exists(_config.ConfigFilePath) ? File.GetLastWriteTimeUtc(_config.ConfigFilePath) : DateTime.MinValue;
        }

        internal void Tick() {
            if (_disposed) return;
            DateTime now = WriteTime();
            if (now == _lastWrite) return;
            _lastWrite = now;
            ModLog.Verbose("ConfigReloader: " + Path.GetFileName(_config.ConfigFilePath) + " changed on disk, reloading");
            _config.Reload();
        }

        public void Dispose() {
            _disposed = true;
            if (RuleLog.IsOn()) ModLog.Verbose("ConfigReloader.Dispose: the config file is no longer watched");
        }
    }
}
