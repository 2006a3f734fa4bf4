// Stand-in for Google Play services (Android.Gms.Common), answering with Host.PlayServices.
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance = new();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => Host.PlayServices;

        // Missing, out of date, disabled or invalid: the user can fix these.
        public bool IsUserResolvableError(int errorCode) => errorCode is 1 or 2 or 3 or 9;
    }
}
