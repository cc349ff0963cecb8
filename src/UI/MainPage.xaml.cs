/*
 * Code-behind for the main page, whose bindings read from the MainViewModel that the XAML sets as
 * BindingContext. Both constructors build the UI and keep that view model, and the back button is
 * held until the user confirms leaving, which then closes the Bluetooth connection.
 */
using Balloons.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BLE.Abstractions.Contracts;
using Balloons.ViewModels;
using ControllerApp.Localization;

namespace Balloons.UI
{
    /// <summary>
    /// Main page showing parameters from Package
    /// </summary> 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private MainViewModel _viewModel;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // InitializeComponent creates the XAML-declared BindingContext, so this cast must come
            // after it; "as" yields null if the context is not a MainViewModel.
            _viewModel = BindingContext as MainViewModel;
        }


        /// <summary>
        /// Constructor that takes a BLE device as input
        /// </summary>
        /// <param name="device">BLE device</param>
        public MainPage(IDevice device)
        {
            InitializeComponent();
            _viewModel = BindingContext as MainViewModel;
        }


        /// <summary>
        /// Triggers an event when pressing the "back" button on the mobile device. Asks the user whether they want to close the interface.
        /// </summary>
        /// <returns>True after ending the event</returns>
        protected override bool OnBackButtonPressed()
        {
            DisplayAlert(LocalizationManager.GetString("Back"), LocalizationManager.GetString("BackToBT"), LocalizationManager.GetString("Yes"), LocalizationManager.GetString("No")).ContinueWith((task) =>
            {
                // Result is true when the accept ("Yes") button was chosen.
                if (task.Result)
                {
                    // The connection is closed before the base back handling pops the page; that
                    // runs on the main thread, as navigation must (this continuation does not).
                    BluetoothHandler.CloseConnection();
                    Device.BeginInvokeOnMainThread(() => base.OnBackButtonPressed());
                }
            });
            // Returning true cancels the default back navigation at once, so the page stays unless
            // the dialog is confirmed.
            return true;
        }



        /// <summary>
        /// Triggers an event displaying an alert dialog when it's not possible to obtain a zero reading for the GPS coordinates
        /// </summary>
        private void OnZeroCoordinate()
        {
            // One-button alert; nothing waits on its result.
            DisplayAlert(LocalizationManager.GetString("Geoloc"), LocalizationManager.GetString("GeolocZero"), LocalizationManager.GetString("Ok"));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }

}
