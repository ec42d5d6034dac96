/*
 * Hosts the web view and steers it as pages load. Each navigation shows or hides the back button
 * and navigation bar, depending on whether the URL is on the home site. tel: and sms: links are
 * cancelled in the web view and handed to the phone dialer or SMS composer, with alerts for bad
 * numbers or failures. A failed load outside the home site pushes NavigationFailurePage. The back
 * button walks web history before leaving the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

namespace iConnect
{

    /* MainPage is the startup page of the Application */
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Matched with Contains, so any URL that includes this text counts as the home site.
        /// </summary>
        public string OriginalURL = "https://portal.example";

        public MainPage()
        {
            InitializeComponent();

            // The view model takes the web view so its refresh command can reload it.
            this.BindingContext = new MainPageVM(webView);

            backButton.IsVisible = false;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void webviewNavigating(object sender, WebNavigatingEventArgs e)
        {
            // tel: and sms: links keep the chrome hidden, since those navigations are cancelled
            // and the page stays where it was.
            if (e.Url.Contains(OriginalURL) ||
                e.Url.StartsWith("tel:") ||
                e.Url.StartsWith("sms:"))
            {
                backButton.IsVisible = false;
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, true);
                backButton.IsVisible = true;
            }


            /* PhoneDialer check */
            if (e.Url.StartsWith("tel:"))
            {
                // The dialer takes the link, so the web view does not load it.
                e.Cancel = true;
                // Example: "tel:(555)%20123-4567" decodes to "tel:(555) 123-4567", is stripped to
                // "tel:555123-4567", and the text after "tel:" is "555123-4567".
                var decodedURL = System.Web.HttpUtility.UrlDecode(e.Url);
                decodedURL = decodedURL.Replace("(", "").Replace(")", "").Replace(" ", "");
                int index = decodedURL.IndexOf("tel");
                string phoneNumber = decodedURL.Substring(index + 4);

                // Accepts 10 to 12 characters, including any hyphens left in, so the 11-character
                // example above is dialed.
                if (phoneNumber != null && phoneNumber != "" && phoneNumber.Length >= 10 && phoneNumber.Length <=12)
                {
                    try
                    {
                        // Each kind of dialer failure is caught and shown as its own alert.
                        PhoneDialer.Open(phoneNumber);
                    }
                    catch(ArgumentNullException exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "Not valid phone number", "OK");
                    }
                    catch (FeatureNotSupportedException exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "Call feature is not supported on this device", "OK");
                    }
                    catch (Exception exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "An error has ocurred", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Alert", "Not valid phone number", "OK");
                }
            }
            else if (e.Url.StartsWith("sms:"))
            {
                // handle SMS Message
                e.Cancel = true;

                var decodedURL = System.Web.HttpUtility.UrlDecode(e.Url);
                int phoneIndex = decodedURL.IndexOf("sms");
                // The message body is taken from after "msg" plus one separator character. Without
                // "msg" the number runs to the end and the message is empty.
                int messageIndex = decodedURL.IndexOf("msg");

                // Example: "sms:5551234567?msg=Hi" gives phoneIndex 0 and messageIndex 15, so the
                // length is 15 - 0 - 5 = 10 and the number is "5551234567".
                string phoneNumber = messageIndex < 0
                    ? decodedURL.Substring(phoneIndex + 4)
                    : decodedURL.Substring(phoneIndex + 4, messageIndex - phoneIndex - 5);
                phoneNumber = phoneNumber.Replace("(", "").Replace(")", "").Replace(" ", "");

                // In the example, the text after "msg=" gives the message "Hi".
                string message = messageIndex < 0 ? "" : decodedURL.Substring(messageIndex + 4);

                // SMS needs exactly 10 characters after stripping, which is stricter than the
                // dialer's 10 to 12.
                if (phoneNumber != null && phoneNumber != string.Empty && phoneNumber.Length == 10)
                {
                    try
                    {
                        await Sms.ComposeAsync(new SmsMessage(message, new[] { phoneNumber }));
                    }
                    catch (ArgumentNullException exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "Not valid phone number", "OK");
                    }
                    catch (FeatureNotSupportedException exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "SMS feature is not supported on this device", "OK");
                    }
                    catch (Exception exception)
                    {
                        System.Console.WriteLine(exception.InnerException);
                        await DisplayAlert("Alert", "An error has ocurred", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Alert", "Not valid phone number", "OK");
                }
            }

        }


        async void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Failed loads on the home site stay in place. Only a failed load elsewhere pushes the
            // failure page.
            if (!e.Url.Contains(OriginalURL) && e.Result == WebNavigationResult.Failure)
            {
                await Navigation.PushAsync(new NavigationFailurePage());
            }
        }

        /// <summary>
        /// Goes back through web history first, and only when none is left pops this page off the
        /// navigation stack.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Does nothing when the web view has no forward history.
        /// </summary>
        void OnForwardButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoForward)
            {
                webView.GoForward();
            }
        }
    }
}
