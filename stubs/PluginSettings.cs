// Replacement for Plugin.Settings: bool and string values in settings.json in the device's storage, read and written on every call.
using System.Text.Json;
using Plugin.Settings.Abstractions;
using StandIn;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool value);
        string GetValueOrDefault(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath => Path.Combine(Host.Storage, "settings.json");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();

        static bool Write(string key, string value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            return true;
        }

        public bool GetValueOrDefault(string key, bool value) => Read().TryGetValue(key, out var stored) ? bool.Parse(stored) : value;

        public string GetValueOrDefault(string key, string value) => Read().GetValueOrDefault(key) ?? value;

        public bool AddOrUpdateValue(string key, bool value) => Write(key, value.ToString());

        public bool AddOrUpdateValue(string key, string value) => Write(key, value);
    }
}
