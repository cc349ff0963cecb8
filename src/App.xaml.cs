/*
 * Sets up storage and translations before building the login screen inside a navigation page, then
 * stores that page's navigation in a static field so the static helpers can unwind modal screens
 * from anywhere.
 */
using System;
using Balloons.UI;
using ControllerApp.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Balloons
{
    public partial class App : Application
    {
        /// <summary>
        /// Null until the constructor runs, so the helpers need an App first.
        /// </summary>
        public static INavigation Navigation;

        public static async void PopAll()
        {
            while (Navigation.ModalStack.Count  > 0)
            {
                await Navigation.PopModalAsync(false);
            }
        }
        public static async void PopToPage<T>() where T:ContentPage
        {
            // Compares exact types, so a subclass of T does not stop the loop; with no T on the stack it
            // stops when the stack is empty.
            while (Navigation.ModalStack.Count > 0 && Navigation.ModalStack[Navigation.ModalStack.Count - 1].GetType() != typeof(T))
            {
                await Navigation.PopModalAsync(false);
            }
        }
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        public App()
        {
            InitializeComponent();

            Balloons.Database.DatabaseInstance.DB.InitializeExternal();          
            LocalizationManager.Initialize();
            MainPage = new NavigationPage(new LoginPage());
            // Taken from the NavigationPage so the helpers act on its modal stack.
            Navigation = this.MainPage.Navigation;
        }

        protected override void OnSleep()
        {
            Utilities.BluetoothHandler.CloseConnection();
        }
    }
}
