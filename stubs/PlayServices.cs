// Stand-in for Google Play services (Xamarin.GooglePlayServices.Basement's Android.Gms.Common):
// answers with the host's Host.PlayServices status.
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => Host.PlayServices;

        public bool IsUserResolvableError(int errorCode) =>
            errorCode is ConnectionResult.ServiceMissing or ConnectionResult.ServiceVersionUpdateRequired or ConnectionResult.ServiceDisabled or ConnectionResult.ServiceInvalid;
    }
}
