/*
 * Code-behind for a page that builds its content from XAML and hides the navigation bar when it is
 * shown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iConnect
{
    public partial class NoInternetConnectionPage : ContentPage
    {
        public NoInternetConnectionPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
