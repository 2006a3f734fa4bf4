// Stand-in for Mono.Android's Android.Views, Widget, Graphics, Media, Util and Runtime; draws nothing (a bitmap keeps its bytes).
using Android.Content;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public enum Keycode
    {
        Back = 4
    }

    public class KeyEvent
    {
    }

    public class View(Context context)
    {
        public Context Context = context;
        public int Id;
        public ViewStates Visibility;

        internal virtual View Find(int id) => Id == id ? this : null;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView(Context context) : View(context)
    {
        public string Text;
    }

    public class FrameLayout(Context context) : View(context)
    {
        readonly List<View> _children = new();

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child) => _children.Add(child);

        public void RemoveView(View view) => _children.Remove(view);

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        string _text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new() { _text = text };

        /// <summary>
        /// Show adds the text to Host.Toasts instead of displaying it, and MakeText ignores the
        /// context and duration, unlike Android.
        /// </summary>
        public void Show() => Host.Toasts.Add(_text);
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        public byte[] Data;
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Copies the bytes without decoding them, so invalid image data still gives a bitmap,
        /// unlike Android, which returns null.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new() { Data = data.Skip(offset).Take(length).ToArray() };
    }
}

namespace Android.Media
{
    public enum AudioContentType
    {
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Alarm = 4
    }

    public class AudioAttributes
    {
        public AudioContentType ContentType;
        public AudioUsageKind Usage;

        public class Builder
        {
            readonly AudioAttributes _attributes = new();

            public Builder SetContentType(AudioContentType contentType) => Set(() => _attributes.ContentType = contentType);
            public Builder SetUsage(AudioUsageKind usage) => Set(() => _attributes.Usage = usage);

            Builder Set(Action set)
            {
                set();
                return this;
            }

            public AudioAttributes Build() => _attributes;
        }
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    public class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>
        /// Calls back at once with a file URI for each path and ignores the MIME types, unlike
        /// Android, which scans in the background.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
                callback?.OnScanCompleted(path, Android.Net.Uri.Parse("file://" + path));
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string msg) => Host.Logs.Add("D/" + tag + ": " + msg);
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
