// Stand-in for Mono.Android's Android.App: activity lifecycle, services, notifications kept by the host.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using StandIn;
using Uri = Android.Net.Uri;

namespace Android.App
{
    public class ActivityAttribute : Attribute
    {
        public string Label, Theme;
        public bool MainLauncher;
        public LaunchMode LaunchMode;
        public ConfigChanges ConfigurationChanges;
    }

    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        // The actions stay in the attribute's metadata; nothing here reads them.
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : Context
    {
        View _content;

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Finish only sets IsFinishing; no OnPause or OnDestroy follows, unlike Android, which
        /// goes on to pause and destroy the activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        public void SetContentView(int layoutResID) => _content = Host.Inflate(this, layoutResID);

        public T FindViewById<T>(int id) where T : View => (T)_content?.Find(id);

        /// <summary>
        /// Records the intent and request code in Host.Intents and starts nothing, unlike Android;
        /// a result arrives only through Host.DeliverResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Host.Intents.Add((intent, requestCode));

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // Back finishes the activity, as Activity.onBackPressed does.
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return false;
            Finish();
            return true;
        }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void Resume() => OnResume();

        internal void SaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context
    {
    }

    // Nothing here is called; the classes give the app's aliases a target.
    public class AlertDialog
    {
    }

    public class Application : Context
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        public Intent Intent;
        public PendingIntentFlags Flags;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new() { Intent = intent, Flags = flags };
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Private = 0,
        Public = 1
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Id = id, Name = name;
        public NotificationImportance Importance = importance;
        public bool Vibration;
        public long[] VibrationPattern;
        public Uri Sound;
        public Android.Media.AudioAttributes AudioAttributes;
        public NotificationVisibility LockscreenVisibility;

        public void EnableVibration(bool vibration) => Vibration = vibration;

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;

        public void SetSound(Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }

    public class Notification
    {
        public string ChannelId, Title, Text;
        public int SmallIcon;
        public PendingIntent ContentIntent;
        public Style ContentStyle;
        public Uri Sound;
        public long[] Vibrate;

        public class Builder
        {
            readonly Notification _notification = new();

            public Builder(Context context)
            {
            }

            // Android has this constructor from API level 26 on.
            public Builder(Context context, string channelId)
            {
                if (Host.SdkInt < 26)
                    throw new MissingMethodException("Notification.Builder(Context, String) needs API level 26");
                _notification.ChannelId = channelId;
            }

            Builder Set(Action set)
            {
                set();
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent) => Set(() => _notification.ContentIntent = intent);
            public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);
            public Builder SetContentText(string text) => Set(() => _notification.Text = text);
            /// <summary>
            /// SetOnlyAlertOnce and SetAutoCancel ignore their argument and set no flag on the
            /// notification, unlike Android's builder, which sets these flags.
            /// </summary>
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetStyle(Style style) => Set(() => _notification.ContentStyle = style);
            public Builder SetSmallIcon(int icon) => Set(() => _notification.SmallIcon = icon);
            public Builder SetChannelId(string channelId) => Set(() => _notification.ChannelId = channelId);
            public Builder SetSound(Uri sound) => Set(() => _notification.Sound = sound);
            public Builder SetVibrate(long[] pattern) => Set(() => _notification.Vibrate = pattern);
            public Notification Build() => _notification;
        }

        public abstract class Style
        {
        }

        public class BigTextStyle : Style
        {
            public string Text;

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels = new();
        public Dictionary<int, Notification> Posted = new();

        /// <summary>
        /// A channel with an id already in use is replaced whole here, whereas Android keeps the
        /// existing channel and updates only its name, its description and some other settings,
        /// such as a lowered importance.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void DeleteNotificationChannel(string channelId) => Channels.Remove(channelId);

        public void Notify(int id, Notification notification) => Posted[id] = notification;
    }
}
