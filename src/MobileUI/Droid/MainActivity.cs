/*
 * Runs the app as one full-screen WebView that shows a local intro page or the remote portal, and
 * connects that WebView to native code. A view client decides which links stay in the WebView,
 * replaces failed portal loads with a local error page and warns once about mobile data. A chrome
 * client handles microphone requests, full-screen video and file uploads. Three JavaScript bridges
 * let the page navigate, report status, send notifications and save files. Permission answers
 * return to OnRequestPermissionsResult and go either to the pending download or to the stored web
 * permission request, while activity results go to a one-shot callback registered through the
 * StartActivity overload.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;
using Java.Interop;
using System.Net;
using Java.Net;
using Android.Media;
using MobileUI.Droid.Helpers;
using Android.Gms.Common;
using AlertDialog = Android.App.AlertDialog;
using Android.Support.V4.App;
using Java.IO;
using Application = Android.App.Application;
using File = System.IO.File;

namespace MobileUI.Droid
{
    [Activity(Label = "Agent", MainLauncher = true, Theme = "@android:style/Theme.NoTitleBar", LaunchMode = LaunchMode.SingleInstance,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public partial class MainActivity : Activity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Root of the portal: relative paths from NavigationInterface.Navigate are appended to it,
        /// its cookies are read after page loads, and its host decides which links stay in the app.
        /// </summary>
        internal static string BaseURL = "https://www.agentportal.example/";
        /// <summary>
        /// Load errors are handled only for URLs containing this text, compared after lowercasing
        /// the URL.
        /// </summary>
        internal static string lookfor = "://www.agentportal.example";
        internal static bool Subscribed;

        internal static string BannerAdID = "ca-app-pub-0000000000000000/0000000000";
        internal static string InterstitialAdID = "ca-app-pub-0000000000000000/0000000000";

        internal WebView WebView;
        
        /// <summary>
        /// Handles the page requests that need native UI (microphone access, full-screen video and
        /// file selection), using fields of the owning activity.
        /// </summary>
        public class AgentChromeClient : WebChromeClient
        {
            readonly MainActivity _activity;

            /// <summary>
            /// Callback of the file chooser in progress; OnActivityResult answers it once and then
            /// clears it.
            /// </summary>
            private IValueCallback _filePathCallback;
            
            public override void OnPermissionRequest(PermissionRequest req)
            {
                // Stored on the activity so that OnRequestPermissionsResult can answer it after
                // the system permission dialog.
                _activity.PermReq = req;
                foreach (var perm in req.GetResources())
                {
                    // Only audio capture is handled; other requested resources are neither granted
                    // nor denied here.
                    switch (perm)
                    {
                        case PermissionRequest.ResourceAudioCapture:
                            if (_activity.CheckSelfPermission(perm) != Android.Content.PM.Permission.Granted)
                            {
                                string[] permissions = { Android.Manifest.Permission.RecordAudio };
                                // When Android says a rationale should be shown, the user has
                                // refused before, so the request is denied and the user is pointed
                                // to the settings instead of being asked again.
                                if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, Android.Manifest.Permission.RecordAudio))
                                {
                                    Toast.MakeText(_activity, "Enable mic in App Settings", ToastLength.Short).Show();
                                    req.Deny();
                                }
                                else
                                {
                                    // The answer comes to OnRequestPermissionsResult under
                                    // AUDIO_PERMISSION_REQUEST_CODE.
                                    ActivityCompat.RequestPermissions(_activity, permissions, AUDIO_PERMISSION_REQUEST_CODE);
                                }
                            }
                            else
                            {
                                req.Grant(new string[] { perm });
                            }
                            break;
                    }
                }
            }
            
            [Obsolete]
            public override void OnShowCustomView(View view, [GeneratedEnum] ScreenOrientation requestedOrientation, ICustomViewCallback callback)
            {
                // The orientation argument is ignored, so both overloads share one path.
                OnShowCustomView(view, callback);
            }

            public override void OnShowCustomView(View view, ICustomViewCallback callback)
            {
                // Only one custom view is shown at a time; a second request is closed at once
                // through its own callback.
                if (_activity.mCustomView != null)
                {
                    callback.OnCustomViewHidden();
                    return;
                }
                _activity.mCustomView = view;
                // The WebView is hidden while the full-screen view fills customViewContainer, and
                // OnHideCustomView reverses these steps.
                _activity.WebView.Visibility = ViewStates.Gone;
                _activity.customViewContainer.Visibility = ViewStates.Visible;
                _activity.customViewContainer.AddView(view);
                _activity.customViewCallback = callback;
            }

            public AgentChromeClient(MainActivity owner)
            {
                _activity = owner;
            }

            public override void OnHideCustomView()
            {
                base.OnHideCustomView();    //Don't remove would lead to crash

                // There is nothing to undo when no custom view is shown.
                if (_activity.mCustomView == null)
                    return;

                _activity.WebView.Visibility = ViewStates.Visible;
                _activity.customViewContainer.Visibility = ViewStates.Gone;

                // Hide the custom view.
                _activity.mCustomView.Visibility = ViewStates.Gone;

                // Remove the custom view from its container.
                _activity.customViewContainer.RemoveView(_activity.mCustomView);
                // Tells the WebView the custom view is gone, then clears the field so the next
                // OnShowCustomView is accepted.
                _activity.customViewCallback.OnCustomViewHidden();
                _activity.mCustomView = null;
            }

            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                _filePathCallback = filePathCallback;
                var accept = fileChooserParams.GetAcceptTypes();
                var i = new Intent();
                foreach (var t in accept)
                {
                    switch (t)
                    {
                        case ".wav":
                            i = i.SetType("audio/wav");
                            break;
                        case ".jpg":
                            i = i.SetType("image/jpeg");
                            break;
                        case ".png":
                            i = i.SetType("image/png");
                            break;
                        default:
                            i = i.SetType(t.Contains("/") ? t : "*/*");
                            break;
                    }
                }
                i.SetAction(Intent.ActionGetContent);
                // Goes through the activity's StartActivity overload so that the result comes back
                // to the local OnActivityResult below; returning true tells the WebView that an
                // answer will arrive through filePathCallback.
                _activity.StartActivity(Intent.CreateChooser(i, "Choose File to Upload.."), PICK_FILE_REQUEST,OnActivityResult);
                return true;
            }

            void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
            {
                if (requestCode == PICK_FILE_REQUEST)
                {
                    // ParseResult turns the chooser result into the URI array the WebView expects,
                    // or null when the user cancelled; clearing the field keeps the callback from
                    // being answered twice.
                    _filePathCallback.OnReceiveValue(FileChooserParams.ParseResult((int)resultCode, data));
                    _filePathCallback = null;
                }
            }
        }


        /// <summary>
        /// Routes navigation, swaps failed portal loads for a local page and shows the mobile-data
        /// notice.
        /// </summary>
        public class AgentViewClient : WebViewClient
        {
            readonly MainActivity _activity;
            /// <summary>
            /// Set by OnPageStarted and reset by OnPageFinished, so the data check only runs after
            /// a load that really started.
            /// </summary>
            bool _loadStarted;
            /// <summary>
            /// Limits the data notice to once per client, which means once per activity instance.
            /// </summary>
            bool _dataWarned;

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest req)
            {
                var url = req.Url.ToString();
                var host = req.Url.Host?.ToLowerInvariant();
                //keep in activity:
                if (!url.StartsWith("file:") && host != Android.Net.Uri.Parse(BaseURL).Host && host != "devpc" || (url.IndexOf("/userguide")!=-1))
                {
                    // Reached for any URL that is not file:, not on the portal host and not on
                    // host "devpc", and for any URL containing "/userguide". Because && binds
                    // tighter than ||, user guide links leave the app even on the portal host;
                    // they open in an outside browser.
                    Intent intent = new Intent(Intent.ActionView, req.Url);
                    // Passing the package name as the application id lets a browser reuse one
                    // window for links coming from this app.
                    intent.PutExtra("com.android.browser.application_id",
                        view.Context.ApplicationInfo.PackageName);
                    intent.AddCategory(Intent.CategoryBrowsable);
                    view.Context.StartActivity(intent);
                    return true;
                }
                view.LoadUrl(url);
                return false;

            }

            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                _loadStarted = true;
            }

            /// <summary>
            /// Reports whether a network is active, and through the out flags whether it is mobile
            /// or roaming.
            /// </summary>
            private bool IsConnected(out bool mobile, out bool roaming)
            {
                mobile = false;
                roaming = false;
                try
                {
                    var connectivityManager = (ConnectivityManager)_activity.GetSystemService(Context.ConnectivityService);
                    // From API 29 any transport other than Wi-Fi, including Ethernet, counts as
                    // mobile, and roaming is never detected.
                    if ((int) Build.VERSION.SdkInt >= 29)
                    {
                        var activeNetwork = connectivityManager.ActiveNetwork;
                        if (activeNetwork == null)
                            return false;
                        var ncap = connectivityManager.GetNetworkCapabilities(activeNetwork);
                        if (ncap==null)
                            return false;
                        if (ncap.HasTransport(TransportType.Wifi))
                        {
                            mobile = false;
                        }
                        else
                        {
                            mobile = true;
                        }
                        return true;
                    }
                    // On older APIs Wi-Fi and Ethernet count as not mobile; a missing
                    // ActiveNetworkInfo throws and lands in the catch.
                    var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
                    mobile = activeNetworkInfo.Type != ConnectivityType.Wifi &&
                             activeNetworkInfo.Type != ConnectivityType.Ethernet;
                    roaming = activeNetworkInfo.IsRoaming;

                    return activeNetworkInfo.IsConnected;
                }
                catch
                {
                    // On any failure the network is assumed up with both flags false, so
                    // OnPageFinished shows no notice.
                    return true;
                }
            }


            public override void OnReceivedError(WebView view, IWebResourceRequest req, WebResourceError err)
            {
                // Errors for URLs outside the portal are ignored and do not reach the base
                // handler.
                if (req.Url.ToString().ToLowerInvariant().IndexOf(lookfor, System.StringComparison.Ordinal) == -1)
                    return;
                ProcessLoadError(view, err.DescriptionFormatted.ToString());
                base.OnReceivedError(view, req, err);
            }

            void ProcessLoadError(WebView view, string msg)
            {
                if (_activity.IsFinishing)
                    return;
                // Replaces the page with the local error page, unless the activity is finishing.
                view.LoadUrl("file:///android_asset/intro/conn_error.html");
            }

            public override void OnReceivedHttpError(WebView view, IWebResourceRequest req, WebResourceResponse resp)
            {
                // Only main-frame HTTP errors replace the page; failing subresources such as
                // images leave it in place.
                if (req.IsForMainFrame)
                    ProcessLoadError(view, resp.ReasonPhrase);
                base.OnReceivedHttpError(view, req, resp);
            }

            public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                base.OnReceivedSslError(view, handler, error);
            }
            
            public override void OnPageFinished(WebView view, string url)
            {
                if (_activity.IsFinishing)
                    return;
                if (url.StartsWith(BaseURL))
                {
                    // Copies the portal's cookie string into Settings.UserInfo after each portal
                    // page load.
                    Settings.UserInfo = CookieManager.Instance.GetCookie(BaseURL);
                }
                // This status text contains no "configuration", so it never sets SkipIntro.
                _activity.SetStatus("Loaded Resources");
                
                //show a toast asking to connect to wifi for audio/video
                if (_loadStarted && !_dataWarned && IsConnected(out var mobile, out var roaming))
                {
                    string status = "";
                    if (mobile)
                        status = "Mobile data is being used";
                    // Roaming takes precedence, so a roaming mobile connection shows the roaming
                    // text.
                    if (roaming)
                        status = "Roaming data is being used";

                    if (status != "")
                    {
                        Toast.MakeText(view.Context, status, ToastLength.Short).Show();
                        // Only a notice that was shown sets the flag, so a Wi-Fi load does not use
                        // up the warning.
                        _dataWarned = true;
                    }
                }
                _loadStarted = false;
            }

            public AgentViewClient(MainActivity owner)
            {
                _activity = owner;
            }
        }

        /// <summary>
        /// Full-screen view from the chrome client; it is non-null exactly while one is shown.
        /// </summary>
        private View mCustomView;
        private FrameLayout customViewContainer;
        private WebChromeClient.ICustomViewCallback customViewCallback;
        /// <summary>
        /// Web permission request awaiting the system dialog; AgentChromeClient sets it and
        /// OnRequestPermissionsResult answers it.
        /// </summary>
        public PermissionRequest PermReq;
        const string TAG = "MainActivity";
        private DownloaderInterface _di;
        /// <summary>
        /// Shares the value 1 with DOWNLOAD_PERMISSION_REQUEST_CODE without conflict, because
        /// activity results and permission results arrive through different callbacks.
        /// </summary>
        private const int PICK_FILE_REQUEST = 1;
        /// <summary>
        /// Single slot: a second StartActivity call before the first result arrives replaces the
        /// first callback.
        /// </summary>
        private Action<int, Android.App.Result, Intent> _resultCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            SetContentView(Resource.Layout.Main);
            WebView = FindViewById<WebView>(Resource.Id.webView);
            customViewContainer = FindViewById<FrameLayout>(Resource.Id.customViewContainer);
            // JavaScript must be on for the bridges below; the names passed to
            // AddJavascriptInterface are the global object names the page calls.
            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(new AgentViewClient(this));
            WebView.SetWebChromeClient(new AgentChromeClient(this));
            _di = new DownloaderInterface(this);
            // Bridges are registered before the first load because an added interface becomes
            // visible to the page only from the next load on.
            WebView.AddJavascriptInterface(new NavigationInterface(this), "NavigationInterface");
            WebView.AddJavascriptInterface(new NotificationInterface(this), "NotificationInterface");
            WebView.AddJavascriptInterface(_di, "DownloaderInterface");
            // After recreation the saved history and page are restored. Otherwise a cold start
            // goes straight to the portal once SkipIntro is set, or shows the intro asset.
            if (savedInstanceState != null)
                WebView.RestoreState(savedInstanceState);
            else if (AppPreferences.SkipIntro)
                WebView.LoadUrl(BaseURL);
            else
                WebView.LoadUrl("file:///android_asset/intro/index.html");
        }

        /// <summary>
        /// Both splash methods touch views and must run on the UI thread; NavigationInterface posts
        /// them there.
        /// </summary>
        public void ShowSplash()
        {
            FindViewById<View>(Resource.Id.splash).Visibility = ViewStates.Visible;
        }

        public void HideSplash()
        {
            FindViewById<View>(Resource.Id.splash).Visibility = ViewStates.Gone;
        }

        protected override void OnResume()
        {
            IsPlayServicesAvailable();
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Request codes for ActivityCompat.RequestPermissions: 1 comes from DownloaderInterface
        /// and 2 from the chrome client's microphone request.
        /// </summary>
        public const int DOWNLOAD_PERMISSION_REQUEST_CODE = 1;
        public const int AUDIO_PERMISSION_REQUEST_CODE = 2;
        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // A grant completes the download named by the last CreateDownload; a denial leaves its
            // packets in memory and points the user to the settings.
            if (requestCode == DOWNLOAD_PERMISSION_REQUEST_CODE)
            {
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    _di.FinishDownload(null);
                    return;
                }
                Toast.MakeText(WebView.Context, "Enable file permissions in App Settings", ToastLength.Long).Show();
                return;
            }

            // Any other code is taken as the microphone request. On grant, all resources of
            // PermReq are granted; an empty result, as when the dialog is dismissed, counts as
            // denial.
            if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
            {
                PermReq.Grant(PermReq.GetResources());
                return;
            }
            PermReq.Deny();
        } 

        public bool IsPlayServicesAvailable()
        {
            // Returns true only when Play Services report Success.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                return false;
            }
            return true;
        }

        void CurrentDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
        }

        public void SetStatus(string status)
        {
            FindViewById<TextView>(Resource.Id.text).Text = status;
            // Any status mentioning "configuration", in any letter case, sets SkipIntro so that
            // later cold starts open the portal directly.
            if (status.ToLowerInvariant().Contains("configuration"))
            {
                AppPreferences.SkipIntro = true;
            }
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The callback fires once for whichever request finishes and is then cleared; the
            // callback itself checks the request code.
            _resultCallback?.Invoke(requestCode, resultCode, data);
            _resultCallback = null;
        }

        /// <summary>
        /// Called instead of recreating the activity on rotation and size changes, as declared in
        /// the Activity attribute, so the WebView keeps its page.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnDestroy()
        {
           base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the WebView history for RestoreState in OnCreate.
            WebView.SaveState(outState);
        }

        /// <summary>
        /// Records the callback and starts the activity for a result, which arrives in
        /// OnActivityResult.
        /// </summary>
        public void StartActivity(Intent intent, int requestCode, Action<int, Android.App.Result, Intent> resultCallback)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back walks the WebView history first and leaves the default behaviour for when there
            // is none.
            if (keyCode == Keycode.Back && WebView.CanGoBack())
            {
                WebView.GoBack();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
    }

    /// <summary>
    /// JavaScript bridge for navigation and status. Its methods run on a WebView background thread,
    /// so all view work is posted to the UI thread through WebView.Post, which runs posted actions
    /// in order.
    /// </summary>
    internal class NavigationInterface : Java.Lang.Object
    {
        readonly MainActivity _activity;

        public NavigationInterface(MainActivity activity)
        {
            _activity = activity;
        }

        [Export]
        [JavascriptInterface]
        public void Navigate(string url)
        {
            // A value not starting with "http" is a path under BaseURL: "account/home" loads
            // BaseURL + "account/home" after the splash is shown. A null url throws here.
            if (!url.StartsWith("http"))
            {
                _activity.WebView.Post(() => { 
                    _activity.ShowSplash();
                });
                _activity.WebView.Post(() =>
                {
                    _activity.WebView.LoadUrl(MainActivity.BaseURL+url); 
                });
            }
            else
            {
                // Absolute URLs inside the portal show the splash first; other sites load without
                // it.
                if (url.IndexOf(MainActivity.BaseURL, System.StringComparison.Ordinal) != -1)
                {
                    _activity.WebView.Post(() =>
                    {
                        _activity.ShowSplash();
                    });
                }

                _activity.WebView.Post(() => { 
                    _activity.WebView.LoadUrl(url); 
                });
            }
        }

        [Export]
        [JavascriptInterface]
        public void SetStatus(string status)
        {
            _activity.WebView.Post(() =>
            {
                _activity.SetStatus(status);//needs to be on ui thread
            });
            // Matching ignores case: "Loading" shows the splash, "Complete" hides it, and other
            // statuses only change the text.
            switch (status.ToLowerInvariant())
            {
                case "loading":
                    _activity.WebView.Post(() =>
                    {
                        _activity.ShowSplash();
                    });
                    break;
                case "complete":
                    _activity.WebView.Post(() =>
                    {
                        _activity.HideSplash();
                    });
                    break;
            }
        }
    }
}
