/*
 * Code-behind for a page that lists devices. It takes its view model from the binding context
 * after InitializeComponent has run, and forwards menu clicks and device selection to that view
 * model.
 */
using Balloons.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Balloons.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothPage : ContentPage
    {
        private BluetoothViewModel _viewModel;
        private ListView _deviceList;

        public BluetoothPage()
        {
            InitializeComponent();

            this._viewModel = this.BindingContext as BluetoothViewModel;
            _deviceList = DevicesList;
        }

        #region Menu item clicks
        void OnMenu(object sender, EventArgs e)
        {
            this._viewModel.OnMenu();
        }

        void OnExit(object sender, EventArgs e)
        {
            this._viewModel.OnExit();
        }

        void OnCrewMap(object sender, EventArgs e)
        {
            _viewModel.OnCrewMap();
        }
        #endregion

        protected override void OnDisappearing()
        {
            // Clearing the selection lets the same row be chosen again the next time the page
            // appears; the null-selection event this raises is ignored by DeviceSelected.
            _deviceList.SelectedItem = null;
            _deviceList.IsRefreshing = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page cannot be left that
            // way.
            return true;
        }

        private void DeviceSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                _viewModel.DeviceSelected(e.SelectedItemIndex);
            }
        }
    }
}
