/*
 * Code-behind that gives the Map control to the view model held as binding context and passes
 * disappearance and center and menu taps to it.
 */
using System;
using Balloons.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Balloons.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        MapViewModel _viewModel;

        public MapPage()
        {
            InitializeComponent();
            // Requires the binding context set in XAML to be a MapViewModel, since otherwise the
            // cast yields null.
            _viewModel = BindingContext as MapViewModel;
            _viewModel.Initialize(Map);
        }

        protected override void OnDisappearing()
        {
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
