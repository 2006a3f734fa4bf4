// Stand-in for Firebase Messaging: a delivery is a call to the service's OnNewToken or OnMessageReceived.
namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage(IDictionary<string, string> data, RemoteMessage.Notification notification = null)
    {
        public IDictionary<string, string> Data = data;

        public Notification GetNotification() => notification;

        public class Notification(string title, string body)
        {
            public string Title = title, Body = body;
        }
    }
}
