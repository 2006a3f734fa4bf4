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
        class Callback : Java.Lang.Object, IValueCallback, WebChromeClient.ICustomViewCallback
        {
            public Java.Lang.Object Value;
            public int Hidden;
            public void OnReceiveValue(Java.Lang.Object value) => Value = value;
            public void OnCustomViewHidden() => Hidden++;
        }

        [Fact]
        public void NavigateShowsTheSplashForPortalPagesOnly()
        {
            Launch();
            Activity.HideSplash();
            Js("NavigationInterface", "Navigate", "cases");
            Assert.Equal((MainActivity.BaseURL + "cases", true), (Web.Url, SplashVisible));
            Activity.HideSplash();
            Js("NavigationInterface", "Navigate", MainActivity.BaseURL + "news");
            Assert.Equal((MainActivity.BaseURL + "news", true), (Web.Url, SplashVisible));
            Activity.HideSplash();
            Js("NavigationInterface", "Navigate", "https://other.example/");
            Assert.Equal(("https://other.example/", false), (Web.Url, SplashVisible));
        }

        [Fact]
        public void SetStatusShowsTheStatusAndDrivesTheSplash()
        {
            Launch();
            Js("NavigationInterface", "SetStatus", "complete");
            Assert.Equal(("complete", false), (Status, SplashVisible));
            Js("NavigationInterface", "SetStatus", "Loading");
            Assert.True(SplashVisible);
            Js("NavigationInterface", "SetStatus", "Reading configuration");
            Assert.Equal(MainActivity.BaseURL, Host.Start<MainActivity>().WebView.Url);
        }

        [Theory]
        [InlineData("https://other.example/page")]
        [InlineData("https://www.agentportal.example/userguide/start")]
        public void OtherSitesAndTheUserGuideOpenInTheBrowser(string url)
        {
            Launch();
            Assert.True(Web.WebViewClient.ShouldOverrideUrlLoading(Web, new WebResourceRequest(url)));
            var intent = Host.Intents.Single().Intent;
            Assert.Equal((Intent.ActionView, url), (intent.Action, intent.Data.ToString()));
            Assert.Equal("com.torroria.Agent", intent.Extras["com.android.browser.application_id"]);
            Assert.Equal(new[] { Intent.CategoryBrowsable }, intent.Categories);
            Assert.Equal(Intro, Web.Url);
        }

        [Theory]
        [InlineData("https://www.agentportal.example/cases")]
        [InlineData(ConnError)]
        [InlineData("http://devpc:8080/")]
        public void PortalFileAndDevLinksLoadInTheWebView(string url)
        {
            Launch();
            Assert.False(Web.WebViewClient.ShouldOverrideUrlLoading(Web, new WebResourceRequest(url)));
            Assert.Equal(url, Web.Url);
            Assert.Empty(Host.Intents);
        }

        [Fact]
        public void FinishedPortalPageKeepsTheLoginAndWarnsOnceOnMobileData()
        {
            CookieManager.Instance.SetCookie(MainActivity.BaseURL, "un=agent7");
            CookieManager.Instance.SetCookie(MainActivity.BaseURL, "session=42; path=/");
            CookieManager.Instance.SetCookie(MainActivity.BaseURL, "pwd=secret");
            Launch();
            Assert.Empty(Host.Toasts);
            Host.Network = ConnectivityType.Mobile;
            Web.LoadUrl(MainActivity.BaseURL);
            Web.LoadUrl(MainActivity.BaseURL + "cases");
            Assert.Equal("un=agent7;pwd=secret;", Helpers.Settings.UserInfo);
            Assert.Equal("Loaded Resources", Status);
            Assert.Equal(new[] { "Mobile data is being used" }, Host.Toasts);
        }

        [Fact]
        public void RoamingBelowSdk29IsWarnedOf()
        {
            Host.SdkInt = 28;
            Host.Network = ConnectivityType.Mobile;
            Host.Roaming = true;
            Launch();
            Assert.Equal(new[] { "Roaming data is being used" }, Host.Toasts);
        }

        [Fact]
        public void LoadErrorsOnThePortalShowTheErrorPage()
        {
            Launch();
            var client = Web.WebViewClient;
            client.OnReceivedError(Web, new WebResourceRequest("https://other.example/ad.js"), new WebResourceError("net::ERR_FAILED"));
            Assert.Equal(Intro, Web.Url);
            client.OnReceivedError(Web, new WebResourceRequest(MainActivity.BaseURL), new WebResourceError("net::ERR_FAILED"));
            Assert.Equal(ConnError, Web.Url);
            Web.LoadUrl(MainActivity.BaseURL);
            client.OnReceivedHttpError(Web, new WebResourceRequest(MainActivity.BaseURL), new WebResourceResponse("Bad Gateway"));
            Assert.Equal(ConnError, Web.Url);
            Web.LoadUrl(MainActivity.BaseURL);
            Activity.Finish();
            client.OnReceivedHttpError(Web, new WebResourceRequest(MainActivity.BaseURL), new WebResourceResponse("Bad Gateway"));
            Assert.Equal(MainActivity.BaseURL, Web.Url);
        }

        [Fact]
        public void BackGoesBackInTheWebViewThenLeavesTheActivity()
        {
            Launch();
            Web.LoadUrl(MainActivity.BaseURL);
            Assert.True(Activity.OnKeyDown(Keycode.Back, new KeyEvent()));
            Assert.Equal((Intro, false), (Web.Url, Activity.IsFinishing));
            Activity.OnKeyDown(Keycode.Back, new KeyEvent());
            Assert.True(Activity.IsFinishing);
        }

        [Fact]
        public void FileChooserHandsThePickedFileToThePage()
        {
            Launch();
            var page = new Callback();
            Assert.True(Web.WebChromeClient.OnShowFileChooser(Web, page, new WebChromeClient.FileChooserParams(".png")));
            var (chooser, requestCode) = Host.Intents.Single();
            var intent = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal((Intent.ActionGetContent, "image/png", 1), (intent.Action, intent.Type, requestCode));
            var picked = Android.Net.Uri.Parse("content://media/external/images/7");
            Host.DeliverResult(Activity, Result.Ok, new Intent { Data = picked });
            Assert.Equal(new[] { picked }, page.Value.Instance);
            Web.WebChromeClient.OnShowFileChooser(Web, page, new WebChromeClient.FileChooserParams("pdf"));
            Assert.Equal("*/pdf", ((Intent)Host.Intents.Last().Intent.Extras[Intent.ExtraIntent]).Type);
            Host.DeliverResult(Activity, Result.Canceled, null);
            Assert.Null(page.Value);
        }

        [Fact]
        public void MicWithRationaleIsDeniedWithAHint()
        {
            Host.Rationale.Add(Manifest.Permission.RecordAudio);
            Launch();
            var request = new PermissionRequest(PermissionRequest.ResourceAudioCapture);
            Web.WebChromeClient.OnPermissionRequest(request);
            Assert.True(request.Denied);
            Assert.Equal(new[] { "Enable mic in App Settings" }, Host.Toasts);
            Assert.Empty(Host.PermissionRequests);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MicIsAskedForAndTheAnswerGoesToThePage(bool grant)
        {
            Launch();
            var request = new PermissionRequest(PermissionRequest.ResourceAudioCapture);
            Web.WebChromeClient.OnPermissionRequest(request);
            var asked = Host.PermissionRequests.Single();
            Assert.Equal((Manifest.Permission.RecordAudio, 2), (asked.Permissions.Single(), asked.RequestCode));
            Host.AnswerPermissions(grant);
            Assert.Equal((grant, !grant), (request.Granted != null, request.Denied));
        }

        [Fact]
        public void MicAlreadyHeldIsGrantedAtOnce()
        {
            Host.Granted.Add(Manifest.Permission.RecordAudio);
            Launch();
            var request = new PermissionRequest(PermissionRequest.ResourceAudioCapture);
            Web.WebChromeClient.OnPermissionRequest(request);
            Assert.Equal(new[] { PermissionRequest.ResourceAudioCapture }, request.Granted);
        }

        [Fact]
        public void FullScreenVideoTakesTheWebViewsPlace()
        {
            Launch();
            var container = Activity.FindViewById<FrameLayout>(Resource.Id.customViewContainer);
            var (video, shown, second) = (new View(Activity), new Callback(), new Callback());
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
            Assert.True(Activity.IsPlayServicesAvailable());
            Host.PlayServices = ConnectionResult.ServiceMissing;
            Assert.False(Activity.IsPlayServicesAvailable());
        }
    }
}
