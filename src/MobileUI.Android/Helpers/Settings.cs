using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;

namespace MobileUI.Droid.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        static readonly string SettingsDefault = string.Empty;
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string UserInfo
        {
            get
            {
                return AppSettings.GetValueOrDefault("userinfo", value: "");
            }
            set
            {
                if (value != null)
                {
                    string[] datas = value.Split(';');
                    string res = "";
                    foreach (string data in datas)
                    {
                        if (data.Trim().StartsWith("un="))
                        {
                            res += data.Trim() + ";";
                        }
                        if (data.Trim().StartsWith("pwd="))
                        {
                            res += data.Trim() + ";";
                        }
                    }
                    AppSettings.AddOrUpdateValue("userinfo", res);
                }
            }
        }
        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }
    }
}
