/*
 * Forwards the four menu buttons' Clicked events to the MenuViewModel that the page's XAML creates
 * as its binding context.
 */
using Balloons.ViewModels;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Balloons.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        MenuViewModel _viewModel;

        public MenuPage()
        {
            InitializeComponent();

            // Must come after InitializeComponent, which sets BindingContext from the XAML; if the
            // context is not a MenuViewModel, the cast gives null and every handler throws
            // NullReferenceException.
            _viewModel = BindingContext as MenuViewModel;
        }

        private void OnDBSave(object sender, EventArgs e) {
            _viewModel.OnDBSave();
        }

        private void OnBackButton(object sender, EventArgs e) {
            _viewModel.OnBack();
        }

        private void OnClearButton(object sender, EventArgs e) {
            _viewModel.OnClearButton();
        }

        private void OnExitButton(object sender, EventArgs e) {
            _viewModel.OnExitButton();
        }
    }
}
