using Android.Views;
using Android.Webkit;
using Android.Widget;
using MobileUI.Droid;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileUI.Droid.Tests
{
    // Each test gets a new stand-in device with its own storage folder.
    public abstract class AppTest : IDisposable
    {
        protected const string Intro = "file:///android_asset/intro/index.html";
        protected const string ConnError = "file:///android_asset/intro/conn_error.html";
        protected MainActivity Activity;

        protected AppTest()
        {
            // Reset also empties the recorded intents, permission requests, toasts, logs,
            // notifications and media store.
            Host.Reset(Directory.CreateTempSubdirectory("mobileui").FullName);
        }

        /// <summary>
        /// Only the storage folder is removed; Activity is left as it is.
        /// </summary>
        public void Dispose() => Directory.Delete(Host.Storage, true);

        protected static string Portal => MainActivity.BaseURL;
        protected WebView Web => Activity.WebView;
        protected bool SplashVisible => Activity.FindViewById<View>(Resource.Id.splash).Visibility == ViewStates.Visible;
        protected string Status => Activity.FindViewById<TextView>(Resource.Id.text).Text;

        protected void Launch() => Activity = Host.Start<MainActivity>();

        protected object Js(string name, string method, params object[] args) => Host.CallJavascript(Web, name, method, args);
    }
}
