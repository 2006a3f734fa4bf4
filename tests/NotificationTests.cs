/*
 * Tests of notification channels, notifications sent by the page, Firebase token and push
 * handling, and stored preferences. The channel and Notify tests launch the app first. The push
 * tests call MyFirebaseMessagingService directly without launching, and expect a notification to
 * be posted anyway. Most tests read the one posted notification through Posted, so a test fails if
 * none or several were posted.
 */
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Media;
using Android.Support.V4.App;
using Firebase.Messaging;
using StandIn;
using Xunit;

namespace MobileUI.Droid.Tests
{
    public class NotificationTests : AppTest
    {
        /// <summary>
        /// Vibration timings expected both on the Alert channel and, below SDK 26, on the
        /// notification itself.
        /// </summary>
        static readonly long[] Pattern = { 200, 200, 200, 200 };
        static readonly string Sound = RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString();
        /// <summary>
        /// Uses Single, so it throws unless exactly one notification was posted.
        /// </summary>
        static Notification Posted => Host.Notifications.Posted.Values.Single();

        [Fact]
        public void StartReplacesTheOldChannelsWithAlertAndInfo()
        {
            // These channels exist before launch; after start, only the Alert and Info channels
            // may remain.
            foreach (var old in new[] { "com.torroria.Agent.alert", "com.torroria.Agent.info" })
                Host.Notifications.CreateNotificationChannel(new NotificationChannel(old, old, NotificationImportance.High));
            Launch();
            Assert.Equal(new[] { "Alert", "Info" }, Host.Notifications.Channels.Keys.Order());
            var (alert, info) = (Host.Notifications.Channels["Alert"], Host.Notifications.Channels["Info"]);
            Assert.Equal((NotificationImportance.High, true, Sound), (alert.Importance, alert.Vibration, alert.Sound.ToString()));
            Assert.Equal((AudioUsageKind.Alarm, NotificationVisibility.Public), (alert.AudioAttributes.Usage, alert.LockscreenVisibility));
            Assert.Equal(Pattern, alert.VibrationPattern);
            Assert.Equal((NotificationImportance.Default, false, NotificationVisibility.Private), (info.Importance, info.Vibration, info.LockscreenVisibility));
        }

        [Theory]
        [InlineData("Alert", true, "Alert")]
        [InlineData("Alert", false, "Info")]
        [InlineData("Info", true, "Info")]
        public void NotifyPostsToAlertOnlyForSoundingAlerts(string type, bool playsound, string channel)
        {
            Launch();
            // The arguments are type, title, text and playsound. The posted title becomes "type:
            // title", for example "Alert: Queue full". Only an Alert with playsound true goes to
            // the Alert channel; every other combination goes to Info. The notification itself has
            // no sound, because the channel supplies it.
            Js("NotificationInterface", "Notify", type, "Queue full", "12 waiting", playsound);
            Assert.Equal((channel, type + ": Queue full", "12 waiting", null), (Posted.ChannelId, Posted.Title, Posted.Text, Posted.Sound));
            Assert.Equal("12 waiting", ((Notification.BigTextStyle)Posted.ContentStyle).Text);
            // Tapping opens MainActivity through a one-shot pending intent, and the small icon
            // comes from the build resource.
            Assert.Equal((Resource.Drawable.no_icon_buildicon, typeof(MainActivity)), (Posted.SmallIcon, Posted.ContentIntent.Intent.Component));
            Assert.Equal(PendingIntentFlags.OneShot, Posted.ContentIntent.Flags);
        }

        [Fact]
        public void BelowSdk26AlertsSoundAndVibrateWithoutChannels()
        {
            // Below SDK 26 no channels are created, so the notification carries the default sound
            // and the vibration pattern itself.
            Host.SdkInt = 25;
            Launch();
            Js("NotificationInterface", "Notify", "Alert", "Queue full", "12 waiting", true);
            Assert.Empty(Host.Notifications.Channels);
            Assert.Equal(Sound, Posted.Sound.ToString());
            Assert.Equal(Pattern, Posted.Vibrate);
        }

        [Fact]
        public void PageGetsTheTokenFirebaseGave()
        {
            // The token arrives before the app starts and must still be returned to the page by
            // GetToken.
            new MyFirebaseMessagingService().OnNewToken("token-1");
            Launch();
            Assert.Equal("token-1", Js("NotificationInterface", "GetToken"));
        }

        [Fact]
        public void PushWithTitleAndBodyInItsDataOpensTheAppWithTheDataAndImage()
        {
            // Binding a listener to port 0 makes the OS pick a free port. The listener is then
            // stopped so HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Answers a single request with three bytes; those exact bytes must become the big
            // picture of the notification.
            server.BeginGetContext(r => server.EndGetContext(r).Response.Close(new byte[] { 1, 2, 3 }, false), null);
            var data = new Dictionary<string, string> { ["title"] = "New case", ["body"] = "Case 12", ["image"] = $"http://127.0.0.1:{port}/case.png" };
            // The title and body in the data win over the notification part ("Other"). Every data
            // entry, image included, is copied into the extras of the tap intent.
            new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage(data, new RemoteMessage.Notification("Other", "Other")));
            Assert.Equal(("Alert", "New case", "Case 12"), (Posted.ChannelId, Posted.Title, Posted.Text));
            Assert.Equal((Resource.Drawable.no_icon_buildicon, typeof(MainActivity)), (Posted.SmallIcon, Posted.ContentIntent.Intent.Component));
            Assert.Equal(data, Posted.ContentIntent.Intent.Extras.ToDictionary(e => e.Key, e => (string)e.Value));
            Assert.Equal(new byte[] { 1, 2, 3 }, ((NotificationCompat.BigPictureStyle)Posted.ContentStyle).Picture.Data);
        }

        [Fact]
        public void PushWithoutTitleInItsDataTakesTheNotification()
        {
            var body = new Dictionary<string, string> { ["body"] = "Case 12" };
            // With no title in the data, both the title and the body come from the notification
            // part, so "Case 13" replaces the data body "Case 12".
            new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage(body, new RemoteMessage.Notification("New case", "Case 13")));
            Assert.Equal(("New case", "Case 13"), (Posted.Title, Posted.Text));
        }

        [Fact]
        public void EachPushKeepsItsOwnNotificationAlsoWhenItsImageFails()
        {
            var service = new MyFirebaseMessagingService();
            foreach (var n in new[] { "1", "2" })
                service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["title"] = "Case", ["body"] = n, ["image"] = "http://localhost:1/case.png" }));
            Assert.Equal(new[] { "1", "2" }, Host.Notifications.Posted.Values.Select(p => (string)p.ContentIntent.Intent.Extras["body"]));
        }

        [Fact]
        public void PreferencesReadBackWhatWasWritten()
        {
            // Preferences that were never written read back as empty strings.
            Assert.Equal(("", ""), (AppPreferences.CacheIdent, Helpers.Settings.GeneralSettings));
            AppPreferences.CacheIdent = "v2";
            Helpers.Settings.GeneralSettings = "dark";
            // UserInfo is stored in the compact "un=a;pwd=b;" form. Writing null afterwards leaves
            // the earlier value in place.
            Helpers.Settings.UserInfo = "un=a; pwd=b";
            Helpers.Settings.UserInfo = null;
            Assert.Equal(("v2", "dark", "un=a;pwd=b;"), (AppPreferences.CacheIdent, Helpers.Settings.GeneralSettings, Helpers.Settings.UserInfo));
        }
    }
}
