// Stand-in for the Plugin.Messaging package (Xam.Plugins.Messaging; not served here): own code written
// from the app's calls, not the vendor's. The phone dialer: each number dialled is recorded for the host.
using System;
using System.Collections.Generic;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        public PhoneDialer PhoneDialer { get; } = new PhoneDialer();
    }

    public class PhoneDialer
    {
        readonly List<string> dialled = new List<string>();

        /// <summary>Host side: whether the device can call (default true).</summary>
        public bool CanMakePhoneCall { get; set; } = true;

        /// <summary>Host side: each number dialled, in order.</summary>
        public IReadOnlyList<string> Dialled
        {
            get { lock (dialled) return dialled.ToArray(); }
        }

        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            if (!CanMakePhoneCall) return;
            lock (dialled) dialled.Add(number);
        }

        /// <summary>Host side: forget the numbers dialled so far.</summary>
        public void Clear()
        {
            lock (dialled) dialled.Clear();
        }
    }
}
