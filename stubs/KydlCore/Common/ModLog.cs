// Stands in for KydlCore's logging and settings helpers: ModLog, ModSync and ConfigOrder.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace KydlCore.Common
{
    // One mod's log: Info, Warn and Error always; Verbose only while its debug switch is on.
    public static class ModLog
    {
        private static ManualLogSource _log;
        private static Func<bool> _debugOn;
        private static readonly Dictionary<string, float> LastEvery = new Dictionary<string, float>();

        public static void Init(ManualLogSource log, string modName, Func<bool> debugOn)
        {
            _log = log;
            _debugOn = debugOn;
        }

        public static void Info(string message) { _log?.LogInfo(message); }
        public static void Warn(string message) { _log?.LogWarning(message); }
        public static void Error(string message) { _log?.LogError(message); }

        public static void Verbose(string message)
        {
            if (_debugOn != null && _debugOn()) _log?.LogDebug(message);
        }

        // A Verbose line at most once per key per that many seconds of game time.
        public static void Every(string key, double seconds, string message)
        {
            if (LastEvery.TryGetValue(key, out float last) && Time.time - last < seconds) return;
            LastEvery[key] = Time.time;
            Verbose(message);
        }
    }

    // The game's server is not rebuilt: this records which config files the server would share, with
    // changes allowed to admins only.
    public static class ModSync
    {
        public static readonly List<ConfigFile> SharedAdminOnly = new List<ConfigFile>();

        public static void ShareAdminOnly(ConfigFile config) { SharedAdminOnly.Add(config); }
    }

    // A ConfigDescription whose tag asks a config manager to list the entry first.
    public static class ConfigOrder
    {
        public sealed class ConfigurationManagerAttributes { public int? Order; }

        public static ConfigDescription First(string description, AcceptableValueBase acceptableValues)
        {
            return new ConfigDescription(description, acceptableValues, new ConfigurationManagerAttributes { Order = int.MaxValue });
        }
    }
}
