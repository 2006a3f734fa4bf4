/*
 * Handles the media scanner's completion callback by logging the scanned path and its resulting
 * content URI at debug level.
 */
using Android.Media;
using Android.Util;
using Java.Lang;

namespace MobileUI.Droid
{
    public class ScanCompletedListener : Object, MediaScannerConnection.IOnScanCompletedListener
    {
        public void OnScanCompleted(string path, Android.Net.Uri uri)
        {
            Log.Debug("ExternalStorage", "Scanned " + path + ":");
            Log.Debug("ExternalStorage", "-> uri=" + uri);
        }
    }
}
