/*
 * Login page that fills its username, password and remember-me checkbox from saved app state when
 * shown, and writes that state back when hidden. The username and remember flag live in the
 * application properties dictionary, and the password lives in SecureStorage. The login button
 * passes the entered text to the view model, which the constructor takes from the page's binding
 * context.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Balloons.ViewModels;

namespace Balloons.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        // Base viewModel for this page
        private LoginViewModel _viewModel;
        // Used to store datas
        private string _username;
        private string _password;
        private bool _remember;

        public LoginPage()
        {
            InitializeComponent();
            // Initialise viewModel
            _viewModel = BindingContext as LoginViewModel;
            // Requires the binding context to be a LoginViewModel; otherwise the cast yields null
            // and this call throws.
            _viewModel.Initialize();

            // Empty strings mean nothing was saved, and OnAppearing only overwrites an entry's
            // text when the loaded value is non-empty.
            _username = "";
            _password = "";
            _remember = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Get username
            if (Application.Current.Properties.ContainsKey("username"))
            {
                _username = Application.Current.Properties["username"].ToString();
            }

            // Get password
            _password = await SecureStorage.GetAsync("password") ?? _password;

            // Get remember
            if (Application.Current.Properties.ContainsKey("remember"))
            {
                // The flag is stored as the string "1" or "0"; any other stored value reads as
                // false.
                _remember = (Application.Current.Properties["remember"].ToString() == "1");
            }

            // Set values
            if (_username != "")
                Username.Text = _username;
            if (_password != "")
                Password.Text = _password;

            Remember.IsChecked = _remember;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Save remember
            if (Remember.IsChecked)
            {
                // Save username
                if (Username.Text != "") { Application.Current.Properties["username"] = Username.Text; }

                // Save password (in the phone's key store, not in the properties file)
                if (Password.Text != "") { SecureStorage.SetAsync("password", Password.Text); }

                // Save yes
                Application.Current.Properties["remember"] = "1";
            }
            else
            {
                // Unchecking the box clears all three saved values, so the next OnAppearing leaves
                // the entries as they are and the box unchecked.
                Application.Current.Properties["username"] = "";
                SecureStorage.Remove("password");
                Application.Current.Properties["remember"] = "0";
            }

            // Removes any "password" key from the properties dictionary in both branches, so the
            // password is kept only in SecureStorage.
            Application.Current.Properties.Remove("password");
            Application.Current.SavePropertiesAsync();
        }

        private void OnLoginButtonClicked(object sender, System.EventArgs e)
        {
            // Send to viewModel
            _viewModel.OnLoginButtonClicked(Username.Text, Password.Text);
        }
    }
}
