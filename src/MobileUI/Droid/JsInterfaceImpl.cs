/*
 * Exposes native Android features to the page in the WebView: one bridge posts local notifications
 * and hands out the push token, and the other collects a file sent from JavaScript in pieces and
 * saves it to the Downloads folder. Notification channels are created once in the constructor, and
 * Notify then picks one for each message. A download runs as CreateDownload, then any number of
 * AddPacket calls, then FinishDownload. The packets stay in memory until that last call, which
 * writes them in order and drops the entry. If storage permission is still pending, FinishDownload
 * returns early, and MainActivity calls it again with null once permission is granted.
 */
using System;
using Android.Support.V4.App;
using Java.Interop;
using Java.Lang;
using Android.Content;
using Android.Net;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using MobileUI.Droid.Helpers;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Provider;
using Debug = System.Diagnostics.Debug;
using File = System.IO.File;
using Settings = MobileUI.Droid.Helpers.Settings;

namespace MobileUI.Droid
{
    internal partial class NotificationInterface : Java.Lang.Object
    {
        readonly Context _context;
        /// <summary>
        /// Channel ids double as their visible names; Notify compares the page-supplied type
        /// against AlertChannel, so the page must send exactly "Alert" to reach the loud channel.
        /// </summary>
        public const string AlertChannel = "Alert";  //importance high
        public const string InfoChannel = "Info";    //importance default

        public NotificationInterface(Context context)
        {
            _context = context;

            // Channels exist only from API 26; on older versions Notify sets sound and vibration
            // on each notification instead.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var alert = new NotificationChannel(AlertChannel, AlertChannel, NotificationImportance.High);
                alert.EnableVibration(true);
                // The pattern alternates wait and vibrate times in milliseconds, starting with a
                // 200 ms wait; Notify uses the same pattern below API 26.
                alert.SetVibrationPattern(new long[] { 200, 200, 200, 200 });
                var att = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.Alarm).Build();
                alert.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), att);
                // Alert content shows in full on the lock screen, while Info content is hidden
                // there.
                alert.LockscreenVisibility = NotificationVisibility.Public;

                var info = new NotificationChannel(InfoChannel, InfoChannel, NotificationImportance.Default);
                info.EnableVibration(false);
                info.LockscreenVisibility = NotificationVisibility.Private;

                // Register the channel with the system
                var nm = (NotificationManager)_context.GetSystemService(Context.NotificationService);
                // Removes two channels registered under older ids so they no longer appear in the
                // app's notification settings.
                nm.DeleteNotificationChannel("com.torroria.Agent.alert"); //old channels
                nm.DeleteNotificationChannel("com.torroria.Agent.info"); //old channels
                // Android keeps a channel's sound, vibration and importance once it exists, so
                // editing those settings above does not change a channel already on a device;
                // re-creating it on each launch is allowed.
                nm.CreateNotificationChannel(alert);
                nm.CreateNotificationChannel(info);
            }
        }

        [Export]
        [JavascriptInterface]
        public void Notify(string type, string title, string text, bool playsound)
        {
            Intent intent = new Intent(_context, typeof(MainActivity));

            // Tapping the notification opens MainActivity; OneShot lets this pending intent fire
            // only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(_context, 0, intent, PendingIntentFlags.OneShot);
            string channel = InfoChannel;
            // Only a sounding message of type "Alert" uses the alert channel; for example,
            // ("Alert", ..., playsound false) and ("Info", ..., playsound true) both go to Info.
            if (playsound && type==AlertChannel)
            {
                channel = AlertChannel;
            }
            Notification.Builder builder =
            ((int)Build.VERSION.SdkInt >= 26 ? new Notification.Builder(_context, channel) : new Notification.Builder(_context))
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(type + ": " + title)
                    .SetContentText(text)
                    .SetOnlyAlertOnce(false)
                    .SetStyle(new Notification.BigTextStyle().BigText(text))
                    .SetSmallIcon(Resource.Drawable.no_icon_buildicon);
            
            // On API 26+ sound and vibration come from the channel; below that only the alert case
            // sets them on the builder, so Info notifications there get neither.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder.SetChannelId(channel);
            }
            else if (channel == AlertChannel)
            {
                builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                builder.SetVibrate(new long[] { 200, 200, 200, 200 });
            }
            var notificationManager = _context.GetSystemService(Context.NotificationService) as NotificationManager;

            var notification = builder.Build();
            // Every call uses id 0, so a new notification replaces the one shown before rather
            // than stacking; a null manager means nothing is shown.
            notificationManager?.Notify(0, notification);

        }

        [Export]
        [JavascriptInterface]
        public string GetToken()
        {
            // Returns the push token that the messaging service saved in OnNewToken.
            return AppPreferences.FirebaseToken;
        }

        partial class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            /// <summary>
            /// Holds the last value passed to OnReceiveValue as text, and stays null when that
            /// value is null.
            /// </summary>
            public string Result;

            public void OnReceiveValue(Java.Lang.Object value)
            {
                Result = value?.ToString();
            }
        }
    }

    internal class DownloaderInterface : Java.Lang.Object
    {
        /// <summary>
        /// One file being assembled: its name and the packet bytes in arrival order, which are
        /// concatenated on save.
        /// </summary>
        class Download
        {
            public string Filename;
            public readonly List<byte[]> Contents = new List<byte[]>();
        }

        readonly Context _context;
        /// <summary>
        /// Name given to the most recent CreateDownload; FinishDownload(null) falls back to it, and
        /// that is how the permission callback in MainActivity resumes a save.
        /// </summary>
        string _filename;
        /// <summary>
        /// Several downloads can be open at once, keyed by file name; lookups take the first match,
        /// and CreateDownload keeps names unique.
        /// </summary>
        readonly List<Download> _downloads = new List<Download>();

        public DownloaderInterface(Context context)
        {
            _context = context;
        }

        [Export]
        [JavascriptInterface]
        public void CreateDownload(string filename)
        {
            // On API 23–28 this raises the storage permission prompt early if needed; the answer
            // is not used here because FinishDownload checks again.
            IsStoragePermissionGranted();
            _filename = filename;
            var d = _downloads.FirstOrDefault(p => p.Filename == _filename);
            if (d == null)
            {
                d = new Download {Filename = _filename};
                _downloads.Add(d);
            }
            else
            {
                // Creating a download under a name that is already open restarts it, and earlier
                // packets are discarded.
                d.Contents.Clear();
            }
        }

        public bool IsStoragePermissionGranted()
        {
            // From API 29 FinishDownload writes through MediaStore, which needs no storage
            // permission.
            if ((int) Build.VERSION.SdkInt >= 29)
                return true;
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                if (_context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) ==
                    Android.Content.PM.Permission.Granted)
                {
                    return true;
                }
                // The context must be an Activity, and MainActivity passes itself. The answer
                // arrives in MainActivity.OnRequestPermissionsResult under
                // DOWNLOAD_PERMISSION_REQUEST_CODE, and false is returned meanwhile.
                ActivityCompat.RequestPermissions((Activity) _context, new[]
                {
                    Android.Manifest.Permission.WriteExternalStorage
                }, MainActivity.DOWNLOAD_PERMISSION_REQUEST_CODE);
                return false;
            }
            // Below API 23 permissions are granted at install time.
            return true;
        }

        [Export]
        [JavascriptInterface]
        public void FinishDownload(string filename)
        {
            // While permission is pending the packets stay in memory; a later grant calls this
            // again with null.
            if (!IsStoragePermissionGranted())
                return;
            if (filename==null)
                filename = _filename;
            var d = _downloads.FirstOrDefault(p => p.Filename == filename);
            // An unknown name does nothing, not even a toast.
            if (d != null)
            {
                string result = "File Saved";
                if ((int) Build.VERSION.SdkInt >= 29)
                {
                    
                    ContentValues values = new ContentValues();
                    ContentResolver resolver = _context.ContentResolver;
                    values.Put(MediaStore.IMediaColumns.DisplayName, filename);
                    values.Put(MediaStore.IMediaColumns.Title, filename);
                    
                    // Size is the sum of all packet lengths; for example, packets of 1024 and 300
                    // bytes give "1324".
                    values.Put(MediaStore.IMediaColumns.Size, d.Contents.Sum(p => p.Length).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // The extension lookup is case-sensitive and falls back to video/mp4:
                    // "clip.ogg" gives audio/ogg, while "photo.JPG" or a name with no dot gets
                    // video/mp4.
                    var contentType = "video/mp4";
                    var dot = filename.LastIndexOf(".");
                    var ext = dot >= 0 ? filename.Substring(dot) : "";
                    var contentUri = MediaStore.Downloads.ExternalContentUri;
                    switch (ext)
                    {
                        case ".jpg":
                            contentType = "image/jpeg";
                            break;
                        case ".mkv":
                            contentType = "video/x-matroska";
                            break;
                        case ".mp3":
                            contentType = "audio/mp3";
                            break;
                        case ".ogg":
                            contentType = "audio/ogg";
                            break;
                    }
                    values.Put(MediaStore.MediaColumns.MimeType, contentType);
                    // Insert creates the Downloads entry, and the packets are then streamed into
                    // it in the order they arrived.
                    var downloadUri = resolver.Insert(contentUri, values);
                    try
                    {
                        var stream = resolver.OpenOutputStream(downloadUri);
                        foreach (var pk in d.Contents)
                        {
                            stream.Write(pk, 0, pk.Length);
                        }
                        stream.Close();
                    }
                    catch (System.Exception ex)
                    {
                        // In this branch the toast shows only the exception message, whereas the
                        // older branch shows the full exception text.
                        result = ex.Message;
                    }
                }
                else
                {
                    try
                    {
                        // GetFileName drops any directory part of the page-supplied name, so
                        // "a/b.txt" is saved as b.txt directly in the public Downloads folder;
                        // FileMode.Create overwrites an existing file of that name.
                        string path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, System.IO.Path.GetFileName(filename));
                        using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        {
                            foreach (var p in d.Contents)
                            {
                                stream.Write(p, 0, p.Length);
                            }
                        }
                        // Asks the media scanner to index the new file so other apps can find it.
                        MediaScannerConnection.ScanFile(_context, new[] { path }, null,new ScanCompletedListener());
                    }
                    catch (System.Exception ex)
                    {
                        result = ex.ToString();
                    }
                }
                

                // The download is removed whether or not saving succeeded, so a failed save can
                // only be repeated by sending all packets again.
                d.Contents.Clear();
                _downloads.Remove(d);
                Toast.MakeText(_context, result, ToastLength.Short).Show();
            }
        }

        [Export]
        [JavascriptInterface]
        public void AddPacket(string filename, string packet)
        {
            var d = _downloads.FirstOrDefault(p => p.Filename == filename);
            if (d != null)
            {
                // Each character of the packet string becomes one byte through code page 1252, and
                // the bytes are appended; packets for a name with no open download are ignored.
                d.Contents.Add(System.Text.Encoding.GetEncoding(1252).GetBytes(packet));
            }
        }
    }
}
