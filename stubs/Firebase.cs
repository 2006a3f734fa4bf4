// Stand-in for Firebase Messaging (Xamarin.Firebase.Messaging): the service base the app overrides and the message
// it receives. Delivering a token or a message is calling the service's OnNewToken or OnMessageReceived.
namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data;
            _notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}
