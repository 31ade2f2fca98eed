// Stands in for BepInEx's Paths: the game's folder (a host may set it) and the config folder below it.
using System.IO;

namespace BepInEx {
    public static class Paths {
        private static string _gameRootPath;

        public static string GameRootPath {
            get { return _gameRootPath ?? Directory.GetCurrentDirectory(); }
            set { _gameRootPath = value; }
        }

        public static string ConfigPath {
            get { return Path.Combine(GameRootPath, "BepInEx", "config"); }
        }
    }
}
