/*
 * A map page that takes its view model from the BindingContext set in XAML, passes it the Map
 * control, and forwards disappearance and button taps to it.
 */
using Balloons.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Balloons.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrewMapPage : ContentPage
    {
        private CrewMapViewModel _viewModel;

        public CrewMapPage()
        {
            InitializeComponent();

            // BindingContext must already be a CrewMapViewModel once InitializeComponent returns,
            // or the next line throws.
            _viewModel = BindingContext as CrewMapViewModel;
            _viewModel.Initialize(Map);
        }
        protected override void OnDisappearing()
        {
            // The view model's cleanup runs before the base handler.
            _viewModel.OnDisappearing();
            base.OnDisappearing();
        }
        private void OnCenterButton(object sender, EventArgs e)
        {
            _viewModel.OnCenter();
        }
        private void OnMenu(object sender, EventArgs e)
        {
            _viewModel.OnMenu();
        }
    }
}
