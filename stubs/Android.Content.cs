// Stand-in for Mono.Android's Android, Android.Content, Android.OS, Android.Provider and Android.Net, answering from the host's device.
using Android.Content.PM;
using Android.Net;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        public ApplicationInfo ApplicationInfo => new() { PackageName = Host.PackageName };

        public ContentResolver ContentResolver => new();

        public Permission CheckSelfPermission(string permission) =>
            Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Any name but NotificationService gives a new ConnectivityManager, while Android returns
        /// null for a service name it doesn't know.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? Host.Notifications : new ConnectivityManager();

        /// <summary>
        /// Records the intent in Host.Intents with request code -1 and starts nothing, unlike
        /// Android; Host.DeliverResult skips such entries.
        /// </summary>
        public void StartActivity(Intent intent) => Host.Intents.Add((intent, -1));
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public string Action, Type;
        public Android.Net.Uri Data;
        public Type Component;
        public ActivityFlags Flags;
        public List<string> Categories = new();
        public Dictionary<string, object> Extras = new();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new() { Action = "android.intent.action.CHOOSER", Extras = { [ExtraIntent] = target } };

        Intent Set(Action set)
        {
            set();
            return this;
        }

        public Intent SetType(string type) => Set(() => Type = type);
        public Intent SetAction(string action) => Set(() => Action = action);
        public Intent PutExtra(string name, string value) => Set(() => Extras[name] = value);
        public Intent AddCategory(string category) => Set(() => Categories.Add(category));
        public Intent AddFlags(ActivityFlags flags) => Set(() => Flags |= flags);
    }

    public class ContentValues
    {
        readonly Dictionary<string, string> _values = new();

        public void Put(string key, string value) => _values[key] = value;

        public string GetAsString(string key) => _values.GetValueOrDefault(key);
    }

    // The media store keeps its entries in the host; an entry's file is in the storage folder's Download folder.
    public class ContentResolver
    {
        /// <summary>
        /// Ignores which collection url names: the new entry's id is its position in
        /// Host.MediaStore, counting from 1 across all inserts.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            Host.MediaStore.Add(values);
            return Android.Net.Uri.Parse(url + "/" + Host.MediaStore.Count);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var values = Host.MediaStore[int.Parse(uri.ToString().Split('/').Last()) - 1];
            var name = values.GetAsString(Android.Provider.MediaStore.IMediaColumns.DisplayName);
            return File.Create(Path.Combine(Host.Folder(Android.OS.Environment.DirectoryDownloads), name));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public enum LaunchMode
    {
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
    }

    public class ApplicationInfo
    {
        public string PackageName;
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.SdkInt;
        }
    }

    public class Bundle
    {
        internal Dictionary<string, object> Values = new();
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// Host.Folder creates the folder, whereas Android's call returns the path without creating
        /// it.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Host.Folder(type));
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public interface IMediaColumns
        {
            const string DisplayName = "_display_name";
            const string Title = "title";
            const string Size = "_size";
        }

        public static class MediaColumns
        {
            public const string MimeType = "mime_type";
        }

        public static class Downloads
        {
            public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/downloads");
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri _uri;

        Uri(string uriString)
        {
            _uri = new System.Uri(uriString);
        }

        /// <summary>
        /// System.Uri throws UriFormatException on a relative or malformed string, while Android's
        /// Uri.parse doesn't validate the string.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        // As on Android, a URI without an authority (mailto:, tel:, file:///) has no host.
        public string Host => _uri.OriginalString.Contains("://") && _uri.Host != "" ? _uri.Host : null;

        public override string ToString() => _uri.OriginalString;
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Ethernet = 3
    }

    // Answers from the host's network: Host.Network (null when offline) and Host.Roaming.
    public class ConnectivityManager : Java.Lang.Object
    {
        public Network ActiveNetwork => StandIn.Host.Network == null ? null : new Network();

        public NetworkInfo ActiveNetworkInfo => StandIn.Host.Network == null ? null : new NetworkInfo();

        public NetworkCapabilities GetNetworkCapabilities(Network network) => new();
    }

    public class Network
    {
    }

    public class NetworkCapabilities
    {
        public bool HasTransport(TransportType transportType) => transportType.ToString() == StandIn.Host.Network.ToString();
    }

    public class NetworkInfo
    {
        public ConnectivityType Type => StandIn.Host.Network.Value;

        public bool IsRoaming => StandIn.Host.Roaming;

        public bool IsConnected => true;
    }
}

namespace Android.Net.Http
{
    public class SslError
    {
    }
}
