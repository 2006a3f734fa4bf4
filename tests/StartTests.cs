/*
 * Tests of how MainActivity starts. A first launch shows Intro behind the splash with the status
 * "Loaded Resources", and registers the three page interfaces in order. With SkipIntro set, the
 * app starts on BaseURL. A restart with saved state returns to the page that was open.
 */
using StandIn;
using Xunit;

namespace MobileUI.Droid.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstLaunchLoadsTheIntroBehindTheSplash()
        {
            Launch();
            Assert.Equal(Intro, Web.Url);
            Assert.True(SplashVisible);
            Assert.Equal("Loaded Resources", Status);
            Assert.Equal(new[] { "NavigationInterface", "NotificationInterface", "DownloaderInterface" }, Web.JavascriptInterfaces.Keys);
        }

        [Fact]
        public void LaunchAfterSkipIntroLoadsThePortal()
        {
            AppPreferences.SkipIntro = true;
            Launch();
            Assert.Equal(MainActivity.BaseURL, Web.Url);
        }

        [Fact]
        public void LaunchWithSavedStateComesBackToTheSavedPage()
        {
            Launch();
            Web.LoadUrl(MainActivity.BaseURL + "cases");
            var state = Host.SaveState(Activity);
            // The new activity is started from the state saved by the previous one, and replaces
            // it in Activity so that Web refers to the new web view.
            Activity = Host.Start<MainActivity>(state);
            Assert.Equal(MainActivity.BaseURL + "cases", Web.Url);
        }
    }
}
