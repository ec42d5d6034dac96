/*
 * View model holding a refresh flag and a command that reloads the supplied web view. After the
 * reload it clears the flag and raises PropertyChanged, so bound views see the reset.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace iConnect
{
    public class MainPageVM : INotifyPropertyChanged
    {
        bool isRefreshing = false;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                NotifyPropertyChanged();
            }
        }

        public Command RefreshCommand { get; set; }

        WebView _webView;

        public MainPageVM(WebView webView)
        {
            _webView = webView;
            RefreshCommand = new Command(RefreshExecute);
        }

        private void RefreshExecute()
        {
            _webView.Reload();
            // Cleared as soon as the reload is requested, not when the page finishes loading.
            IsRefreshing = false;
        }
                

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name, so the IsRefreshing setter raises
        /// "IsRefreshing".
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }


    }
}
