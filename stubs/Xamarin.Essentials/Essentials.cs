// Stand-in for the phone's device features (connectivity, phone dialer, SMS composer), which the
// Xamarin.Essentials package only implements on a phone. The dialer and the composer print what
// they would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess networkAccess = NetworkAccess.Internet;

        /// <summary>
        /// Set by the phone stand-in; every set raises ConnectivityChanged, repeats included.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return networkAccess; }
            set
            {
                networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.WriteLine("Phone dialer: " + number);
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string[] recipients)
        {
            Body = body;
            Recipients = recipients;
        }

        public string Body { get; }

        public string[] Recipients { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine("SMS to " + string.Join(", ", message.Recipients) + ": " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
