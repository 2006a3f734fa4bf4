/*
 * Exposes three app-wide values as static properties that read and write the plugin's shared
 * settings store under fixed string keys, so every access goes straight to CrossSettings.Current
 * and nothing is cached in this class.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace MobileUI.Droid {
    public class AppPreferences {
        private static ISettings AppSettings {
            get {
                return CrossSettings.Current;
            }
        }

        public static bool SkipIntro
        {
            get {
                return AppSettings.GetValueOrDefault ("SkipIntro", false);
            }
            set {
                AppSettings.AddOrUpdateValue ("SkipIntro", value);
            }
        }
		public static string CacheIdent
		{
			get
			{
                // An unset key reads back as the empty string, not null.
                return AppSettings.GetValueOrDefault("CacheIdent", value: "");
			}
			set
			{
			    AppSettings.AddOrUpdateValue("CacheIdent", value);
			}
		}
        public static string FirebaseToken
        {
            get
            {
                return AppSettings.GetValueOrDefault("FirebaseToken", value: "");
            }
            set
            {
                AppSettings.AddOrUpdateValue("FirebaseToken", value);
            }
        }
    }
}
