// Stand-in for the Android support library (Android.Support.V4.App).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using StandIn;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => Host.Rationale.Contains(permission);

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Host.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Notification.Builder
        {
            public Builder(Context context, string channelId) : base(context) => SetChannelId(channelId);
        }

        public class BigPictureStyle : Notification.Style
        {
            public Bitmap Picture;

            public BigPictureStyle BigPicture(Bitmap picture)
            {
                Picture = picture;
                return this;
            }
        }
    }

    public static class NotificationManagerCompat
    {
        /// <summary>
        /// Returns the NotificationManager itself, unlike the support library, which wraps it in a
        /// NotificationManagerCompat.
        /// </summary>
        public static NotificationManager From(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);
    }

    // Nothing here is called; the class gives the app's alias a target.
    public class TaskStackBuilder
    {
    }
}
