/*
 * Tests of the download interface the page calls. Each test sets the host's SDK level and granted
 * permissions, launches the app and sends CreateDownload, AddPacket and FinishDownload for one
 * file name. It then checks the file in the Download folder of the host storage, the single media
 * store entry, the toasts and the log. The calls must arrive in that order: packets sent before
 * CreateDownload never reach the saved file.
 */
using System.Text;
using Android;
using Android.Provider;
using StandIn;
using Xunit;

namespace MobileUI.Droid.Tests
{
    public class DownloadTests : AppTest
    {
        string Saved(string name) => Path.Combine(Host.Storage, "Download", name);

        /// <summary>
        /// Sends one complete download: create, one AddPacket per part in the given order, then
        /// finish.
        /// </summary>
        void Download(string name, params string[] parts)
        {
            Js("DownloaderInterface", "CreateDownload", name);
            foreach (var part in parts)
                Js("DownloaderInterface", "AddPacket", name, part);
            Js("DownloaderInterface", "FinishDownload", name);
        }

        [Theory]
        [InlineData("report.mp3", "audio/mp3")]
        [InlineData("clip", "video/mp4")]
        public void DownloadIsSavedToTheMediaStore(string name, string type)
        {
            Launch();
            // A packet sent before any CreateDownload for this name must be dropped, and "stale"
            // must also be left out, because the following CreateDownload in Download starts the
            // file afresh.
            Js("DownloaderInterface", "AddPacket", name, "lost");
            Js("DownloaderInterface", "CreateDownload", name);
            Js("DownloaderInterface", "AddPacket", name, "stale");
            // The parts are joined and written as Latin-1, one byte per character: "café " is 5
            // bytes and "olé" is 3, so Size reads "8".
            Download(name, "caf\u00e9 ", "ol\u00e9");
            var entry = Host.MediaStore.Single();
            var columns = new[] { MediaStore.IMediaColumns.DisplayName, MediaStore.IMediaColumns.Title, MediaStore.IMediaColumns.Size, MediaStore.MediaColumns.MimeType };
            Assert.Equal(new[] { name, name, "8", type }, columns.Select(entry.GetAsString));
            Assert.Equal(Encoding.Latin1.GetBytes("caf\u00e9 ol\u00e9"), File.ReadAllBytes(Saved(name)));
            Assert.Equal("File Saved", Host.Toasts.Single());
            // A second FinishDownload after the file is saved must not add another media store
            // entry.
            Js("DownloaderInterface", "FinishDownload", name);
            Assert.Single(Host.MediaStore);
        }

        [Theory]
        [InlineData(true, "File Saved")]
        [InlineData(false, "Enable file permissions in App Settings")]
        public void BelowSdk29TheDownloadWaitsForTheStoragePermission(bool grant, string toast)
        {
            // On SDK 28 the file is held until the storage permission is answered: request code 1,
            // nothing written yet. A grant saves the file and logs the media scan; a denial shows
            // the settings hint instead.
            Host.SdkInt = 28;
            Launch();
            Download("a.txt", "hello");
            var asked = Host.PermissionRequests.Last();
            Assert.Equal((Manifest.Permission.WriteExternalStorage, 1), (asked.Permissions.Single(), asked.RequestCode));
            Assert.False(File.Exists(Saved("a.txt")));
            Host.AnswerPermissions(grant);
            Assert.Equal((grant, toast), (File.Exists(Saved("a.txt")), Host.Toasts.Single()));
            Assert.Equal(grant, Host.Logs.Contains("D/ExternalStorage: Scanned " + Saved("a.txt") + ":"));
        }

        [Fact]
        public void BelowSdk29WithTheStoragePermissionTheDownloadIsSavedAtOnce()
        {
            Host.SdkInt = 23;
            Host.Granted.Add(Manifest.Permission.WriteExternalStorage);
            Launch();
            // Folders in the name are dropped: the file lands directly under Download as a.txt.
            Download("reports/a.txt", "hello");
            Assert.Equal(("hello", "File Saved"), (File.ReadAllText(Saved("a.txt")), Host.Toasts.Single()));
        }

        [Theory]
        [InlineData(34)]
        [InlineData(28)]
        public void FailedWriteShowsTheError(int sdk)
        {
            Host.SdkInt = sdk;
            Host.Granted.Add(Manifest.Permission.WriteExternalStorage);
            // A plain file named Download sits where the folder should be, so the write fails on
            // both paths. The toast shown is the error text, which contains "Download".
            File.WriteAllText(Path.Combine(Host.Storage, "Download"), "");
            Launch();
            Download("a.txt", "hello");
            Assert.Contains("Download", Host.Toasts.Single());
        }
    }
}
