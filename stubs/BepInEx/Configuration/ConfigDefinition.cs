// Stands in for BepInEx's ConfigDefinition, ConfigDescription and acceptable-value classes.
using System;

namespace BepInEx.Configuration {
    public class ConfigDefinition : IEquatable<ConfigDefinition> {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Section and key go unchecked here; BepInEx's ConfigDefinition throws on characters such
        /// as '=' or line breaks.
        /// </summary>
        public ConfigDefinition(string section, string key) {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other) {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }
        public override int GetHashCode() { return HashCode.Combine(Section, Key); }
        public override string ToString() { return Section + "." + Key; }
    }

    public class ConfigDescription {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }
    }

    public abstract class AcceptableValueBase {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// No check that min is at most max, which BepInEx's range throws on.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value) {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }
}
