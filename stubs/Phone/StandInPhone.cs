// Stand-in for the phone and its Xamarin.Forms platform: it starts App, shows its current page,
// plays the WebView's renderer (loading pages with an HttpClient), shows alerts and passes on the
// user's actions. It draws nothing: the screen is printed as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using iConnect;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class StandInPhone
    {
        const string Commands = "commands: open URL | tap TEXT | pull | online | offline";

        static readonly HttpClient client = new HttpClient();

        readonly Dictionary<WebView, History> histories = new Dictionary<WebView, History>();
        Page shown;

        static StandInPhone()
        {
            Device.PlatformServices = new Platform();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Platform());
            MessagingCenter.Subscribe<Page, AlertArguments>(client, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                // Alerts complete at once with false here, without waiting for a user, where a
                // platform shows a dialog and completes only when it is dismissed.
                alert.SetResult(false);
            });
        }

        /// <summary>
        /// Starts the app as a platform does, online or offline.
        /// </summary>
        public StandInPhone(bool offline)
        {
            Connectivity.NetworkAccess = offline ? NetworkAccess.None : NetworkAccess.Internet;
            new App().SendStart();
            Show();
        }

        public Page CurrentPage => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        /// <summary>
        /// Carries out one of the user's actions and returns the screen after it, or the list of
        /// commands when the action is not one of them.
        /// </summary>
        public string Do(string action)
        {
            string[] words = action.Trim().Split(new[] { ' ' }, 2);
            string argument = words.Length > 1 ? words[1] : null;
            // Pages are found by walking logical children from the current page and skipping
            // invisible branches, unlike a platform, which renders the visual tree.
            WebView webView = Visible(CurrentPage).OfType<WebView>().FirstOrDefault();
            RefreshView refreshView = Visible(CurrentPage).OfType<RefreshView>().FirstOrDefault();

            if (words[0] == "open" && argument != null && webView != null)
            {
                Load(webView, argument, WebNavigationEvent.NewPage);
            }
            else if (words[0] == "tap" && argument != null)
            {
                Button button = Buttons(CurrentPage).FirstOrDefault(b => b.Text == argument);
                if (button == null)
                {
                    return "no button: " + argument + Environment.NewLine;
                }
                ((IButtonController)button).SendClicked();
            }
            else if (words[0] == "pull" && refreshView != null)
            {
                refreshView.IsRefreshing = true;
            }
            else if (words[0] == "online" || words[0] == "offline")
            {
                Connectivity.NetworkAccess = words[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None;
            }
            else
            {
                return Commands + Environment.NewLine;
            }
            Show();
            return Screen();
        }

        public string Screen()
        {
            Page page = CurrentPage;
            var screen = new StringBuilder(page.GetType().Name + Environment.NewLine);
            screen.AppendLine(NavigationPage.GetHasNavigationBar(page)
                ? "bar: " + string.Join(" ", TitleButtons(page).Select(b => b.Text))
                : "bar: hidden");
            foreach (Element element in Visible(page))
            {
                if (element is Label label)
                {
                    screen.AppendLine("label: " + label.Text);
                }
                else if (element is Button button)
                {
                    screen.AppendLine("button: " + button.Text);
                }
                else if (element is Image image)
                {
                    Stream stream = (image.Source as IStreamImageSource)?.GetStreamAsync().Result;
                    screen.AppendLine("image: " + (stream == null ? "missing" : stream.Length + " bytes"));
                }
                else if (element is WebView webView)
                {
                    History history = histories[webView];
                    screen.AppendLine("web: " + history.Urls.ElementAtOrDefault(history.Index));
                }
            }
            return screen.ToString();
        }

        /// <summary>
        /// Shows the current page when it changed, loading the source of each new web view on it.
        /// A load can push another page, which is then shown in turn.
        /// </summary>
        void Show()
        {
            while (CurrentPage != shown)
            {
                shown = CurrentPage;
                shown.IsPlatformEnabled = true;
                foreach (WebView webView in Visible(shown).OfType<WebView>().Where(w => !histories.ContainsKey(w)).ToList())
                {
                    histories[webView] = new History();
                    webView.GoBackRequested += (sender, e) => Move(webView, -1, WebNavigationEvent.Back);
                    webView.GoForwardRequested += (sender, e) => Move(webView, 1, WebNavigationEvent.Forward);
                    webView.ReloadRequested += (sender, e) => Move(webView, 0, WebNavigationEvent.Refresh);
                    Load(webView, ((UrlWebViewSource)webView.Source).Url, WebNavigationEvent.NewPage);
                }
            }
        }

        void Move(WebView webView, int step, WebNavigationEvent navigationEvent)
        {
            History history = histories[webView];
            history.Index += step;
            Load(webView, history.Urls[history.Index], navigationEvent);
        }

        /// <summary>
        /// The WebView renderer's part: Navigating for every URL, then for http and https a place in
        /// the history, a GET and Navigated with its result.
        /// </summary>
        void Load(WebView webView, string url, WebNavigationEvent navigationEvent)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
            IWebViewController controller = webView;
            controller.SendNavigating(navigating);
            if (navigating.Cancel || !(url.StartsWith("http://") || url.StartsWith("https://")))
            {
                return;
            }

            History history = histories[webView];
            if (navigationEvent == WebNavigationEvent.NewPage)
            {
                history.Urls.RemoveRange(history.Index + 1, history.Urls.Count - history.Index - 1);
                history.Urls.Add(url);
                history.Index++;
            }
            controller.CanGoBack = history.Index > 0;
            controller.CanGoForward = history.Index < history.Urls.Count - 1;

            bool ok;
            try
            {
                // The page is fetched synchronously with a plain GET and only its status is
                // checked, so Navigated is sent before Load returns; a platform web view loads and
                // renders in the background and signals later.
                ok = client.GetAsync(url).Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                ok = false;
            }
            Console.WriteLine("loading " + url + ": " + (ok ? "ok" : "failed"));
            controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url,
                ok ? WebNavigationResult.Success : WebNavigationResult.Failure));
        }

        static IEnumerable<Button> TitleButtons(Page page)
        {
            View titleView = NavigationPage.GetTitleView(page);
            return titleView == null ? Enumerable.Empty<Button>() : Visible(titleView).OfType<Button>();
        }

        static IEnumerable<Button> Buttons(Page page)
        {
            IEnumerable<Button> buttons = Visible(page).OfType<Button>();
            return NavigationPage.GetHasNavigationBar(page) ? TitleButtons(page).Concat(buttons) : buttons;
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement view && !view.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                foreach (Element descendant in Visible(child))
                {
                    yield return descendant;
                }
            }
        }

        class History
        {
            public List<string> Urls = new List<string>();
            public int Index = -1;
        }

        /// <summary>
        /// The platform's services that the app reaches; the rest are not supported.
        /// </summary>
        class Platform : IPlatformServices, ISystemResourcesProvider
        {
            public bool IsInvokeRequired => false;

            /// <summary>
            /// Runs the action at once on the calling thread, where a platform posts it to its UI
            /// thread to run later.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// Returns an empty dictionary, so the system styles that a platform supplies are
            /// absent.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();

            /// <summary>
            /// Always Unspecified here, where a platform reports the device's light or dark
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            // One font size for every named size: nothing is drawn.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            /// <summary>
            /// Throws here, where a platform returns its name, such as iOS or Android.
            /// </summary>
            public string RuntimePlatform => throw new NotSupportedException();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}
