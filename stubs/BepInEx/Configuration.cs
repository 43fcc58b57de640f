// Stand-in for BepInEx.Configuration: binds settings from a plug-in's .cfg file. See README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration
{
    /// <summary>A .cfg file of [Section] headers, "Key = Value" lines and # comments.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This stub only reads the file, and a missing file leaves every setting at its default.
        /// BepInEx's ConfigFile also writes the file, creating it with the bound defaults.
        /// </summary>
        public ConfigFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _values[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            T value = defaultValue;
            if (_values.TryGetValue(section + "." + key, out string? text))
            {
                try
                {
                    value = typeof(T).IsEnum
                        ? (T)Enum.Parse(typeof(T), text, ignoreCase: true)
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception exception) when (exception is FormatException or ArgumentException or InvalidCastException or OverflowException)
                {
                    value = defaultValue;
                }
            }

            if (description.AcceptableValues != null)
            {
                value = (T)description.AcceptableValues.Clamp(value!);
            }

            return new ConfigEntry<T>(value);
        }
    }

    /// <summary>A bound setting.</summary>
    public sealed class ConfigEntry<T>
    {
        public ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Here the setter stores any value as given. In BepInEx, setting Value clamps it to the
        /// acceptable values and raises SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>A setting's description and the values it accepts.</summary>
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase? AcceptableValues { get; }
    }

    /// <summary>The values a setting accepts.</summary>
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>Accepts values from a minimum to a maximum; others are clamped into the range.</summary>
    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }
}
