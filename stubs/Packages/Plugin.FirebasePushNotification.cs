// Stand-in for the Plugin.FirebasePushNotification package (not served here): own code written from the
// app's calls, not the vendor's. The push service: the host sets the token and raises a token refresh
// or an opened notification (RefreshToken, OpenNotification).
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "")
        {
            Data = data;
            Identifier = identifier;
        }

        public IDictionary<string, object> Data { get; }
        public string Identifier { get; }
    }

    public static class CrossFirebasePushNotification
    {
        public static PushNotificationService Current { get; } = new PushNotificationService();
    }

    public class PushNotificationService
    {
        /// <summary>The device's push token (the host sets it).</summary>
        public string Token { get; set; }

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>Host side: the service hands out a new token.</summary>
        public void RefreshToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        /// <summary>Host side: the user opens a notification carrying this data.</summary>
        public void OpenNotification(IDictionary<string, object> data, string identifier = "")
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data ?? new Dictionary<string, object>(), identifier));
        }

        /// <summary>Host side: drop every handler the app attached (e.g. between tests).</summary>
        public void ClearHandlers()
        {
            OnTokenRefresh = null;
            OnNotificationOpened = null;
        }
    }
}
