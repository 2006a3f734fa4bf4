// Stand-in for Mono.Android's Android.Webkit; it fetches nothing: assets come from the app's Assets folder, other pages' errors from the host.
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled;
    }

    public class WebView : View
    {
        const string AssetPrefix = "file:///android_asset/";
        int _index = -1;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings = new();
        public WebViewClient WebViewClient = new();
        public WebChromeClient WebChromeClient = new();
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces = new();
        public List<string> History = new();
        public string Url => _index < 0 ? null : History[_index];

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        // The host has one thread: a posted action runs at once.
        public bool Post(Action action)
        {
            action();
            return true;
        }

        public void LoadUrl(string url)
        {
            History.RemoveRange(_index + 1, History.Count - _index - 1);
            History.Add(url);
            _index++;
            Load();
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            _index--;
            Load();
        }

        public void SaveState(Bundle outState)
        {
            outState.Values["WebView.History"] = History.ToList();
            outState.Values["WebView.Index"] = _index;
        }

        public void RestoreState(Bundle inState)
        {
            History.AddRange((List<string>)inState.Values["WebView.History"]);
            _index = (int)inState.Values["WebView.Index"];
            Load();
        }

        void Load()
        {
            WebViewClient.OnPageStarted(this, Url, null);
            // A missing asset gives OnReceivedError and then no OnPageFinished, while Android's
            // WebView still calls onPageFinished after a failed load.
            if (Url.StartsWith(AssetPrefix) && !File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", Url.Substring(AssetPrefix.Length))))
                WebViewClient.OnReceivedError(this, new WebResourceRequest(Url), new WebResourceError("net::ERR_FILE_NOT_FOUND"));
            else
                WebViewClient.OnPageFinished(this, Url);
        }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) { }
    }

    public class WebChromeClient
    {
        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }

        public class FileChooserParams(params string[] acceptTypes)
        {
            public string[] GetAcceptTypes() => acceptTypes;

            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data) =>
                resultCode == (int)Android.App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
        }

        public virtual void OnPermissionRequest(PermissionRequest request) { }

        [Obsolete]
        public virtual void OnShowCustomView(View view, ScreenOrientation requestedOrientation, ICustomViewCallback callback) { }

        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }

        public virtual void OnHideCustomView() { }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    // A page's request for a device resource; it keeps the app's answer.
    public class PermissionRequest(params string[] resources)
    {
        public const string ResourceAudioCapture = "android.webkit.resource.AUDIO_CAPTURE";
        public string[] Granted;
        public bool Denied;

        public string[] GetResources() => resources;

        public void Grant(string[] resources) => Granted = resources;

        public void Deny() => Denied = true;
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public class WebResourceRequest(string url, bool isForMainFrame = true) : IWebResourceRequest
    {
        public Android.Net.Uri Url { get; } = Android.Net.Uri.Parse(url);
        public bool IsForMainFrame => isForMainFrame;
    }

    public class WebResourceError(string description)
    {
        public string DescriptionFormatted = description;
    }

    public class WebResourceResponse(string reasonPhrase)
    {
        public string ReasonPhrase = reasonPhrase;
    }

    public class SslErrorHandler
    {
    }

    // Cookies are kept in the host by site and name.
    public class CookieManager
    {
        public static CookieManager Instance = new();

        /// <summary>
        /// Only the name=value part before the first ';' is kept, under the URL's host; attributes
        /// such as Path, Domain and Expires are dropped, whereas Android's CookieManager honours
        /// them.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0].Trim().Split('=', 2);
            Host.Cookies[(new System.Uri(url).Host, pair[0])] = pair[1];
        }

        public string GetCookie(string url)
        {
            var site = new System.Uri(url).Host;
            var cookies = Host.Cookies.Where(c => c.Key.Site == site).Select(c => c.Key.Name + "=" + c.Value).ToList();
            return cookies.Count == 0 ? null : string.Join("; ", cookies);
        }
    }
}
