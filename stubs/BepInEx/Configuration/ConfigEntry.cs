// Stands in for BepInEx's ConfigEntryBase and ConfigEntry<T>: one bound setting and its text form.
using System;
using System.Globalization;

namespace BepInEx.Configuration {
    public abstract class ConfigEntryBase {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description) {
            ConfigFile = configFile;
            Definition = definition;
            Description = description ?? new ConfigDescription("");
        }

        public string GetSerializedValue() {
            return ToText(BoxedValue);
        }

        public void SetSerializedValue(string text) {
            object value;
            // Text that fails to parse is dropped silently here; BepInEx logs a warning and keeps
            // the old value.
            if (TryParse(text, SettingType, out value)) BoxedValue = value;
        }

        internal static string ToText(object value) {
            if (value is bool) return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static bool TryParse(string text, Type type, out object value) {
            try {
                // Convert.ChangeType cannot produce enums, so an enum setting never parses here;
                // BepInEx's type converter reads enums by name.
                value = Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                return true;
            } catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) {
                value = null;
                return false;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T value, ConfigDescription description)
            : base(configFile, definition, description) {
            _value = Clamp(value);
        }

        public T Value {
            get { return _value; }
            set {
                value = Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override Type SettingType { get { return typeof(T); } }

        public override object BoxedValue {
            get { return _value; }
            set { Value = (T)value; }
        }

        private T Clamp(T value) {
            var acceptable = Description.AcceptableValues;
            return acceptable == null ? value : (T)acceptable.Clamp(value);
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs {
        public ConfigEntryBase ChangedSetting { get; }

        public SettingChangedEventArgs(ConfigEntryBase changedSetting) {
            ChangedSetting = changedSetting;
        }
    }
}
