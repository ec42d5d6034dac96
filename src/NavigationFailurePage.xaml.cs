/*
 * Shown after a failed load. It hides its navigation bar, and OK pushes a fresh MainPage rather
 * than returning.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iConnect
{
    public partial class NavigationFailurePage : ContentPage
    {
        public NavigationFailurePage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void OnClick_OkButton(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new MainPage());
        }
    }
}
