/*
 * Receives push tokens and messages from Firebase Cloud Messaging. A new token is saved so the
 * page can read it through NotificationInterface.GetToken. Each message becomes a notification on
 * the Alert channel; tapping it opens MainActivity with the message data as intent extras, and an
 * optional picture is fetched from a URL in the data before the notification is shown.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Firebase.Messaging;
using TaskStackBuilder = Android.Support.V4.App.TaskStackBuilder;
using Java.Lang;
using System.Net;

namespace MobileUI.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService: FirebaseMessagingService
    {
        static int _notificationId = System.Environment.TickCount; //from the uptime, so no restart reuses an id

        public override void OnNewToken(string token)
        {
            AppPreferences.FirebaseToken = token;
            base.OnNewToken(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            RemoteMessage.Notification notification = message.GetNotification();
            IDictionary<string, string> data = message.Data;

            var messageBody = "";
            var messageTitle = "";
            // The data payload wins when it holds both title and body; otherwise the notification
            // payload is used, and with neither both stay empty.
            if(data!=null && data.ContainsKey("body") && data.ContainsKey("title"))
            {
                messageBody = data["body"];
                messageTitle = data["title"];
            }
            else if(notification!=null) { 
                messageBody = notification.Body;
                messageTitle = notification.Title;
            }
            
			this.SendNotification(messageTitle, messageBody, message.Data);
        }

        void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop is added to the intent, and every data key and value becomes a string
            // extra.
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // Incrementing first gives each message its own request code and notification id (for
            // example 5000 becomes 5001), so notifications stack and their pending intents stay
            // distinct instead of replacing each other.
            var pendingIntent = PendingIntent.GetActivity(this, ++_notificationId, intent, PendingIntentFlags.OneShot);

            var builder = new NotificationCompat.Builder(this, NotificationInterface.AlertChannel)
                     .SetContentTitle(title)
                     .SetContentText(messageBody)
                     .SetAutoCancel(false)
                     .SetSmallIcon(Resource.Drawable.no_icon_buildicon)
                     .SetContentIntent(pendingIntent);

            var imageUrl = "";
            if (data.ContainsKey("image"))
            {
                imageUrl = data["image"];
            }

            // The picture is downloaded synchronously inside the message callback.
            if (!string.IsNullOrEmpty(imageUrl))
            {
                var bitmap = GetImageBitmapFromUrl(imageUrl);
                builder.SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(bitmap));
            }

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(_notificationId, builder.Build());
        }

        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                try
                {
                    var imageBytes = webClient.DownloadData(url);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                }
                catch (WebException)
                {
                    //unreachable image: the notification goes without it
                }
            }
            // Null when the download fails with a WebException, returns no bytes, or cannot be
            // decoded as an image.
            return imageBitmap;
        }
    }
}
