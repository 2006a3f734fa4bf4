/*
 * Tests of the web page host. They cover navigation and the splash, status text, links that leave
 * for the browser, error pages, capture of the login cookies, mobile data and roaming warnings,
 * the back key, the file chooser, the microphone permission, full-screen video and the Play
 * Services check. Each test launches MainActivity and then drives the web view, its WebViewClient
 * and WebChromeClient as the browser engine would. Callback records what the app hands back to the
 * page.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Net;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using StandIn;
using Xunit;

namespace MobileUI.Droid.Tests
{
    public class PageTests : AppTest
    {
        /// <summary>
        /// Serves as both the page's file chooser callback and the full-screen view callback. Value
        /// keeps the last value received, and Hidden counts how many times the view was hidden.
        /// </summary>
        class Callback : Java.Lang.Object, IValueCallback, WebChromeClient.ICustomViewCallback
        {
            public Java.Lang.Object Value;
            public int Hidden;
            public void OnReceiveValue(Java.Lang.Object value) => Value = value;
            public void OnCustomViewHidden() => Hidden++;
        }

        [Theory]
        [InlineData("cases", "https://www.agentportal.example/cases", true)]
        [InlineData("https://www.agentportal.example/news", "https://www.agentportal.example/news", true)]
        [InlineData("https://other.example/", "https://other.example/", false)]
        public void NavigateShowsTheSplashForPortalPagesOnly(string path, string url, bool splash)
        {
            Launch();
            // Hiding the splash first means SplashVisible reflects only what Navigate did. A
            // relative path such as "cases" is resolved against the portal address; only portal
            // addresses show the splash.
            Activity.HideSplash();
            Js("NavigationInterface", "Navigate", path);
            Assert.Equal((url, splash), (Web.Url, SplashVisible));
        }

        [Fact]
        public void SetStatusShowsTheStatusAndDrivesTheSplash()
        {
            Launch();
            // "complete" hides the splash and "Loading" shows it again. After "Reading
            // configuration", a newly started MainActivity opens the portal instead of the intro.
            Js("NavigationInterface", "SetStatus", "complete");
            Assert.Equal(("complete", false), (Status, SplashVisible));
            Js("NavigationInterface", "SetStatus", "Loading");
            Assert.True(SplashVisible);
            Js("NavigationInterface", "SetStatus", "Reading configuration");
            Assert.Equal(Portal, Host.Start<MainActivity>().WebView.Url);
        }

        [Theory]
        [InlineData("https://other.example/page", true)]
        [InlineData("https://www.agentportal.example/userguide/start", true)]
        [InlineData("https://www.agentportal.example/cases", false)]
        [InlineData(ConnError, false)]
        [InlineData("http://devpc:8080/", false)]
        [InlineData("https://portal.example/", true)]
        [InlineData("https://devpc.other.example/", true)]
        [InlineData("mailto:help@agentportal.example", true)]
        public void OtherSitesAndTheUserGuideOpenInTheBrowser(string url, bool browser)
        {
            Launch();
            // Returning true means the browser took the link and the web view stays on Intro.
            // Other sites, the portal user guide, look-alike hosts and mailto go out. Other portal
            // pages, the error page and the local host on port 8080 stay in the app.
            Assert.Equal(browser, Web.WebViewClient.ShouldOverrideUrlLoading(Web, new WebResourceRequest(url)));
            Assert.Equal((browser ? Intro : url, browser ? 1 : 0), (Web.Url, Host.Intents.Count));
            foreach (var (intent, _) in Host.Intents)
            {
                Assert.Equal((Intent.ActionView, url, Intent.CategoryBrowsable), (intent.Action, intent.Data.ToString(), intent.Categories.Single()));
                // The browser intent names the app's own package as the calling application.
                Assert.Equal("com.torroria.Agent", intent.Extras["com.android.browser.application_id"]);
            }
        }

        [Fact]
        public void FinishedPortalPageKeepsTheLoginAndWarnsOnceOnMobileData()
        {
            // Cookies are set before launch. After a portal page finishes loading, only un and pwd
            // are kept, as "un=agent7;pwd=secret;", and the session cookie is left out.
            foreach (var cookie in new[] { "un=agent7", "session=42; path=/", "pwd=secret" })
                CookieManager.Instance.SetCookie(Portal, cookie);
            Launch();
            Assert.Empty(Host.Toasts);
            Host.Network = ConnectivityType.Mobile;
            Web.LoadUrl(Portal);
            Web.LoadUrl(Portal + "cases");
            Assert.Equal("un=agent7;pwd=secret;", Helpers.Settings.UserInfo);
            Assert.Equal("Loaded Resources", Status);
            // Two portal loads on mobile data give exactly one warning, and launching on the
            // default network gives none.
            Assert.Equal(new[] { "Mobile data is being used" }, Host.Toasts);
        }

        [Fact]
        public void RoamingBelowSdk29IsWarnedOf()
        {
            Host.SdkInt = 28;
            Host.Network = ConnectivityType.Mobile;
            Host.Roaming = true;
            Launch();
            // With roaming on SDK 28, the warning is shown at launch without any page load.
            Assert.Equal(new[] { "Roaming data is being used" }, Host.Toasts);
        }

        [Fact]
        public void LoadErrorsOnThePortalShowTheErrorPage()
        {
            Launch();
            var (client, portal, error) = (Web.WebViewClient, new WebResourceRequest(Portal), new WebResourceResponse("Bad Gateway"));
            // A failed third-party resource is ignored. A failed portal request, or an HTTP error
            // on the portal page itself, switches to ConnError. An HTTP error on the favicon
            // request does not. Once the activity is finishing, even a portal HTTP error changes
            // nothing.
            client.OnReceivedError(Web, new WebResourceRequest("https://other.example/ad.js"), new WebResourceError("net::ERR_FAILED"));
            Assert.Equal(Intro, Web.Url);
            client.OnReceivedError(Web, portal, new WebResourceError("net::ERR_FAILED"));
            Assert.Equal(ConnError, Web.Url);
            Web.LoadUrl(Portal);
            client.OnReceivedHttpError(Web, new WebResourceRequest(Portal + "favicon.ico", false), error);
            Assert.Equal(Portal, Web.Url);
            client.OnReceivedHttpError(Web, portal, error);
            Assert.Equal(ConnError, Web.Url);
            Web.LoadUrl(Portal);
            Activity.Finish();
            client.OnReceivedHttpError(Web, portal, error);
            Assert.Equal(Portal, Web.Url);
        }

        [Fact]
        public void BackGoesBackInTheWebViewThenLeavesTheActivity()
        {
            Launch();
            Web.LoadUrl(Portal);
            // With history available, Back is consumed and returns to Intro. With none left, the
            // next Back finishes the activity.
            Assert.True(Activity.OnKeyDown(Keycode.Back, new KeyEvent()));
            Assert.Equal((Intro, false), (Web.Url, Activity.IsFinishing));
            Activity.OnKeyDown(Keycode.Back, new KeyEvent());
            Assert.True(Activity.IsFinishing);
        }

        [Fact]
        public void FileChooserHandsThePickedFileToThePage()
        {
            Launch();
            var (page, picked) = (new Callback(), Android.Net.Uri.Parse("content://media/external/images/7"));
            Assert.True(Web.WebChromeClient.OnShowFileChooser(Web, page, new WebChromeClient.FileChooserParams(".png")));
            var (chooser, requestCode) = Host.Intents.Single();
            var intent = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal((Intent.ActionGetContent, "image/png", 1), (intent.Action, intent.Type, requestCode));
            Host.DeliverResult(Activity, Result.Ok, new Intent { Data = picked });
            Assert.Equal(new[] { picked }, page.Value.Instance);
            Web.WebChromeClient.OnShowFileChooser(Web, page, new WebChromeClient.FileChooserParams("image/*"));
            Web.WebChromeClient.OnShowFileChooser(Web, page, new WebChromeClient.FileChooserParams(""));
            Assert.Equal(new[] { "image/*", "*/*" }, Host.Intents.Skip(1).Select(i => ((Intent)i.Intent.Extras[Intent.ExtraIntent]).Type));
            Host.DeliverResult(Activity, Result.Canceled, null);
            Assert.Null(page.Value);
        }

        /// <summary>
        /// Builds an audio capture request, hands it to the chrome client and returns it so that
        /// Granted or Denied can be checked afterwards.
        /// </summary>
        PermissionRequest AskForMic()
        {
            var request = new PermissionRequest(PermissionRequest.ResourceAudioCapture);
            Web.WebChromeClient.OnPermissionRequest(request);
            return request;
        }

        [Fact]
        public void MicWithRationaleIsDeniedWithAHint()
        {
            // When a rationale is due, the page is denied at once and told to use App Settings; no
            // system request is made.
            Host.Rationale.Add(Manifest.Permission.RecordAudio);
            Launch();
            Assert.True(AskForMic().Denied);
            Assert.Equal(new[] { "Enable mic in App Settings" }, Host.Toasts);
            Assert.Empty(Host.PermissionRequests);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MicIsAskedForAndTheAnswerGoesToThePage(bool grant)
        {
            Launch();
            var request = AskForMic();
            var asked = Host.PermissionRequests.Single();
            // The microphone uses request code 2. The user's answer is passed on to the page's
            // request as either a grant or a denial.
            Assert.Equal((Manifest.Permission.RecordAudio, 2), (asked.Permissions.Single(), asked.RequestCode));
            Host.AnswerPermissions(grant);
            Assert.Equal((grant, !grant), (request.Granted != null, request.Denied));
        }

        [Fact]
        public void MicAlreadyHeldIsGrantedAtOnce()
        {
            // A microphone permission that is already held is granted without asking the system.
            Host.Granted.Add(Manifest.Permission.RecordAudio);
            Launch();
            Assert.Equal(new[] { PermissionRequest.ResourceAudioCapture }, AskForMic().Granted);
        }

        [Fact]
        public void FullScreenVideoTakesTheWebViewsPlace()
        {
            Launch();
            var container = Activity.FindViewById<FrameLayout>(Resource.Id.customViewContainer);
            var (video, shown, second) = (new View(Activity), new Callback(), new Callback());
            // The video replaces the web view inside the container. A second view while one is
            // showing is refused: its callback gets one hide and the container keeps a single
            // child. Hiding restores the web view, empties the container and notifies the first
            // callback once.
            Web.WebChromeClient.OnShowCustomView(video, shown);
            Assert.Equal((ViewStates.Gone, ViewStates.Visible, video), (Web.Visibility, container.Visibility, container.GetChildAt(0)));
            Web.WebChromeClient.OnShowCustomView(new View(Activity), second);
            Assert.Equal((1, 1), (second.Hidden, container.ChildCount));
            Web.WebChromeClient.OnHideCustomView();
            Assert.Equal((ViewStates.Visible, ViewStates.Gone, 0, 1), (Web.Visibility, container.Visibility, container.ChildCount, shown.Hidden));
        }

        [Fact]
        public void PlayServicesAnswerFromTheDevice()
        {
            Launch();
            // The answer follows the device's Play Services result, so ServiceMissing gives false.
            Assert.True(Activity.IsPlayServicesAvailable());
            Host.PlayServices = ConnectionResult.ServiceMissing;
            Assert.False(Activity.IsPlayServicesAvailable());
        }
    }
}
