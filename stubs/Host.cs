// The stand-in Android host (as Robolectric is for Java apps), not part of Android: the device, activity starts, deliveries, and what the app did.
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace StandIn
{
    public static class Host
    {
        static Host()
        {
            // Android's runtime has code page 1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Reset(Path.Combine(AppContext.BaseDirectory, "device"));
        }

        // The device.
        public static int SdkInt, PlayServices;
        public static string Storage;
        public static HashSet<string> Granted, Rationale;
        public static ConnectivityType? Network;
        public static bool Roaming;
        internal static Dictionary<(string Site, string Name), string> Cookies;

        // What the app did.
        public static List<(Intent Intent, int RequestCode)> Intents;
        public static List<(Activity Activity, string[] Permissions, int RequestCode)> PermissionRequests;
        public static List<string> Toasts, Logs;
        public static NotificationManager Notifications;
        public static List<ContentValues> MediaStore;

        public static string PackageName =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package").Value;

        // A new device, on Wi-Fi with Play services, whose storage is the given folder.
        public static void Reset(string storage)
        {
            Storage = Directory.CreateDirectory(storage).FullName;
            (SdkInt, PlayServices, Network, Roaming) = (34, 0, ConnectivityType.Wifi, false);
            (Granted, Rationale, Cookies) = (new(), new(), new());
            (Intents, PermissionRequests, Toasts, Logs, Notifications, MediaStore) = (new(), new(), new(), new(), new(), new());
        }

        public static T Start<T>(Bundle savedInstanceState = null) where T : Activity, new()
        {
            var activity = new T();
            activity.Create(savedInstanceState);
            activity.Resume();
            return activity;
        }

        public static Bundle SaveState(Activity activity)
        {
            var outState = new Bundle();
            activity.SaveInstanceState(outState);
            return outState;
        }

        // The activity started last for a result ends with this result.
        public static void DeliverResult(Activity activity, Result resultCode, Intent data) =>
            activity.ActivityResult(Intents.Last(i => i.RequestCode >= 0).RequestCode, resultCode, data);

        // The user answers the last permission request.
        public static void AnswerPermissions(bool grant)
        {
            var (activity, permissions, requestCode) = PermissionRequests.Last();
            if (grant)
                Granted.UnionWith(permissions);
            activity.OnRequestPermissionsResult(requestCode, permissions, Answers(permissions));
        }

        // A page calls a JavaScript interface; only methods marked [JavascriptInterface] are reachable.
        public static object CallJavascript(WebView view, string name, string method, params object[] args)
        {
            var target = view.JavascriptInterfaces[name];
            return target.GetType().GetMethods().Single(m => m.Name == method && m.IsDefined(typeof(JavascriptInterfaceAttribute))).Invoke(target, args);
        }

        // Permissions already held are granted at once, as Android does; the others wait for AnswerPermissions.
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            PermissionRequests.Add((activity, permissions, requestCode));
            if (permissions.All(Granted.Contains))
                activity.OnRequestPermissionsResult(requestCode, permissions, Answers(permissions));
        }

        static Permission[] Answers(string[] permissions) =>
            permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();

        // A folder of the device's shared storage, such as Download; the device always has it.
        internal static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Storage, name)).FullName;

        // Builds the views of Resources/layout/<name>.xml, the layout's name and ids found through the app's Resource class.
        internal static View Inflate(Activity activity, int layoutResID)
        {
            var resource = activity.GetType().Assembly.GetTypes().First(t => t.Name == "Resource");
            var name = resource.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == layoutResID).Name;
            var layout = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml"));
            return Inflate(activity, resource.GetNestedType("Id"), layout);
        }

        static View Inflate(Context context, Type ids, XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var type = typeof(View).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t));
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = (int)ids.GetField(id.Split('/')[1]).GetValue(null);
            var visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            foreach (var child in element.Elements())
                ((FrameLayout)view).AddView(Inflate(context, ids, child));
            return view;
        }
    }
}
