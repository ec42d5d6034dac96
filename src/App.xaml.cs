/*
 * Builds the app's root page and keeps it in step with network access. At construction the
 * MainPage is wrapped in a NavigationPage, then swapped for a NoInternetConnectionPage if there is
 * no Internet access. Once the app starts, connectivity changes drive the same swap in both
 * directions. The handler checks which page is currently the root, so a page is rebuilt only when
 * the kind of page has to change.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iConnect
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new MainPage());


            /* Handle when your app has no Internet connection  */
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                MainPage = new NavigationPage(new NoInternetConnectionPage());
            }
        }

        /// <summary>
        /// The connectivity handler is attached here, so before start only the constructor's
        /// one-time check decides the page.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            /* Subscribe "Connectivity_ConnectivityChanged" to connectivity change event */
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        /* Event that is triggered when connectivity state changes */
        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkAccess access = e.NetworkAccess;

            // Reads the root page type inside the NavigationPage, falling back to MainPage's own
            // type if it is not wrapped.
            Type oldPageType = (MainPage as NavigationPage)?.RootPage?.GetType() ?? MainPage?.GetType();

            // Example: going offline to online with a NoInternetConnectionPage root builds a new
            // MainPage, but a repeated Internet event with a MainPage root leaves it, and its web
            // view, untouched.
            if (access == NetworkAccess.Internet && oldPageType != typeof(MainPage))
            {
                MainPage = new NavigationPage(new MainPage());
            }
            else if (access != NetworkAccess.Internet && oldPageType != typeof(NoInternetConnectionPage))
            {
                MainPage = new NavigationPage(new NoInternetConnectionPage());
            }

        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {

        }
    }
}
