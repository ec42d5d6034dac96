/*
 * Runs xunit tests that drive the whole app through StandInPhone and check its pages, bar buttons,
 * web history and device calls. Each test gets Console redirected to a StringWriter, so Printed
 * can return the lines printed since its last call for the dialer, SMS, alert and loading checks,
 * and then clear them. Two URLs are built once per run: Serve starts an HttpListener on a port
 * that FreePort found free, and ClosedPort takes another free port on which nothing listens.
 * Navigate raises the web view's Navigating event directly, so a test can see whether the app
 * cancels a link.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using iConnect;
using Phone;
using Xamarin.Forms;
using Xunit;

// Application.Current and Connectivity are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iConnect.Tests
{
    /// <summary>
    /// Each test starts the app through the phone stand-in, as its program does, and acts as the
    /// user would. What the dialer, the SMS composer and the alerts print is read from Console.
    /// </summary>
    public class AppTests : IDisposable
    {
        // A local web server whose every page loads, and a URL on a closed port that fails.
        static readonly string Server = Serve();
        /// <summary>
        /// FreePort releases the port before returning, so a GET to this URL is refused and Load
        /// prints it as failed.
        /// </summary>
        static readonly string ClosedPort = "http://127.0.0.1:" + FreePort() + "/";

        /// <summary>
        /// Kept so that Dispose can restore the real output; xunit creates a new instance for each
        /// test, so the constructor and Dispose bracket every test.
        /// </summary>
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        public AppTests()
        {
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
        }

        string Printed()
        {
            string printed = output.ToString();
            // Clearing the buffer makes the next call return only later output, which the tests
            // rely on when they call Printed once to drop the start-up lines.
            output.GetStringBuilder().Clear();
            return printed;
        }

        [Fact]
        public void StartsOnThePortalOnlineAndOnTheOfflinePageOffline()
        {
            var phone = new StandInPhone(offline: false);
            Assert.IsType<MainPage>(phone.CurrentPage);
            Assert.Single(phone.CurrentPage.Navigation.NavigationStack);
            // Names under .example are reserved and never resolve, so the start page's GET fails,
            // yet Screen still shows its URL because Load records the history entry before
            // fetching.
            Assert.Contains("loading https://portal.example: failed", Printed());
            Assert.Equal("MainPage\nbar: hidden\nweb: https://portal.example\n", phone.Screen());

            phone = new StandInPhone(offline: true);
            Assert.IsType<NoInternetConnectionPage>(phone.CurrentPage);
            // A byte count means the image source produced a stream, so the offline page's image
            // was found.
            Assert.Matches(@"image: \d+ bytes", phone.Screen());
        }

        [Fact]
        public void ConnectionChangesSwapThePages()
        {
            var phone = new StandInPhone(offline: false);
            phone.Do("offline");
            Assert.IsType<NoInternetConnectionPage>(phone.CurrentPage);
            phone.Do("online");
            Page page = phone.CurrentPage;
            Assert.IsType<MainPage>(page);
            // A repeated online still raises ConnectivityChanged, so this checks that the app
            // keeps the same page instead of pushing a new one.
            phone.Do("online");
            Assert.Same(page, phone.CurrentPage);
        }

        [Fact]
        public void OutsidePagesShowTheBarAndPortalPagesHideIt()
        {
            var phone = new StandInPhone(offline: false);
            Assert.Contains("bar: Back Forward\n", phone.Do("open " + Server));
            Assert.Contains("bar: Back Forward\n", phone.Do("open " + Server + "hotel"));
            Assert.Contains("bar: hidden\n", phone.Do("open https://portal.example/news"));
        }

        [Fact]
        public void TelLinksDialTheCleanedNumberOrAlert()
        {
            var phone = new StandInPhone(offline: false);
            Printed();
            phone.Do("open tel:(555)%20123-4567");
            // For tel:(555)%20123-4567 the dialer gets 555123-4567: the parentheses and the
            // escaped space are gone, but the hyphen stays.
            Assert.Equal("Phone dialer: 555123-4567\n", Printed());
            phone.Do("open tel:555123");
            Assert.Equal("Alert: Alert: Not valid phone number [OK]\n", Printed());
            // A valid number must still cancel the navigation, so the web view never loads the tel
            // link itself.
            Assert.True(Navigate(phone, "tel:5551234567").Cancel);
        }

        [Fact]
        public void SmsLinksComposeTheMessageOrAlert()
        {
            var phone = new StandInPhone(offline: false);
            Printed();
            phone.Do("open sms:(555)%20123%204567?msg=Hello%20there");
            // Escapes are decoded in both the number and msg, and the brackets and spaces are
            // dropped from the number, which leaves 5551234567.
            Assert.Equal("SMS to 5551234567: Hello there\n", Printed());
            phone.Do("open sms:555123?msg=Hi");
            Assert.Equal("Alert: Alert: Not valid phone number [OK]\n", Printed());
            phone.Do("open sms:5551234567?msg=Your%20sms%20msg");
            Assert.Equal("SMS to 5551234567: Your sms msg\n", Printed());
            phone.Do("open sms:5551234567");
            // Without a msg parameter, the SMS body is empty.
            Assert.Equal("SMS to 5551234567: \n", Printed());
            Assert.True(Navigate(phone, "sms:5551234567").Cancel);
        }

        [Fact]
        public void AFailedOutsidePagePushesTheRetryPage()
        {
            var phone = new StandInPhone(offline: false);
            Page first = phone.CurrentPage;
            phone.Do("open " + ClosedPort);
            Assert.IsType<NavigationFailurePage>(phone.CurrentPage);
            phone.Do("tap Try Again");
            Assert.IsType<MainPage>(phone.CurrentPage);
            Assert.NotSame(first, phone.CurrentPage);
            // Three pages are expected, with the newest a MainPage other than the first, so Try
            // Again pushes a page instead of returning to the old one.
            Assert.Equal(3, phone.CurrentPage.Navigation.NavigationStack.Count);
        }

        [Fact]
        public void BackAndForwardWalkTheWebHistoryThenTheNavigationStack()
        {
            var phone = new StandInPhone(offline: false);
            phone.Do("open " + Server + "?a");
            phone.Do("open " + Server + "?b");
            Assert.Contains("web: " + Server + "?a\n", phone.Do("tap Back"));
            Assert.Contains("web: " + Server + "?b\n", phone.Do("tap Forward"));

            phone.Do("open " + ClosedPort);
            phone.Do("tap Try Again");
            // Load gives a mailto link no history entry, so the new MainPage's web history holds
            // one URL, and Back has to leave the page for the retry page below it.
            phone.Do("open mailto:help@portal.example");
            phone.Do("tap Back");
            Assert.IsType<NavigationFailurePage>(phone.CurrentPage);
        }

        [Fact]
        public void PullReloadsTheCurrentPageAndClearsTheSpinner()
        {
            var phone = new StandInPhone(offline: false);
            phone.Do("open " + Server);
            Printed();
            phone.Do("pull");
            // Pull only sets IsRefreshing, so a single loading line for the same URL shows that
            // the app reloaded the current page in response.
            Assert.Equal("loading " + Server + ": ok\n", Printed());
            Assert.False(phone.CurrentPage.FindByName<RefreshView>("refreshView").IsRefreshing);
        }

        // Sends Navigating for a link as the web view's renderer does: it loads the link unless
        // the app cancels it.
        static WebNavigatingEventArgs Navigate(StandInPhone phone, string url)
        {
            // NewPage with no source, as for a tapped link; Cancel is read after the app's
            // handlers have run.
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, url);
            ((IWebViewController)phone.CurrentPage.FindByName<WebView>("webView")).SendNavigating(navigating);
            return navigating;
        }

        static string Serve()
        {
            var listener = new HttpListener();
            string url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    // Closing each response unread answers every request with the default 200 and
                    // an empty body, so every URL under this prefix loads; the loop runs in the
                    // background for the whole test run.
                    listener.GetContext().Response.Close();
                }
            });
            return url;
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back from the bound endpoint
            // before the socket is released.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
