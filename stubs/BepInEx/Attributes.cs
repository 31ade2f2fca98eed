// Stands in for BepInEx's BepInPlugin and BepInDependency attributes.
using System;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// Version stays a string here; BepInEx parses it into a System.Version.
        /// </summary>
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        public string DependencyGUID { get; }
        public string MinimumVersion { get; }

        public BepInDependency(string guid) : this(guid, null) { }

        public BepInDependency(string guid, string minimumVersion) {
            DependencyGUID = guid;
            MinimumVersion = minimumVersion;
        }
    }
}
