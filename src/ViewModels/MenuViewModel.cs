/*
 * Backs the menu page. Back and main both pop the menu modal, and exit closes the app through
 * ICommon. The two database commands either export a copy of the message database or clear its
 * tables, and each reports the outcome in an alert.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Balloons.Utilities;
using Balloons.Database;
using Balloons.UI;

namespace Balloons.ViewModels
{
    public class MenuViewModel : LocalizedBase
    {
        private ICommon _common = DependencyService.Get<ICommon>();

        public void OnMain()
        {
            NavigateToPage(null);
        }

        public void OnBack()
        {
            NavigateToPage(null);
        }

        public void OnExitButton()
        {
            _common.CloseApplication();
        }

        public void OnDBSave()
        {
            string exportPath = System.IO.Path.Combine(_common.DownloadDirectory, "BalloonsDB.db3");

            try
            {
                // Copies Messages.db3 from LocalApplicationData to BalloonsDB.db3 in the download
                // directory. Any failure, such as a missing source file, shows the exception
                // message instead.
                string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Messages.db3");
                // Overwrites an earlier export only once the copy can be made.
                File.Copy(dbPath, exportPath, true);

                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Database successfully exported", "Ok");
            }
            catch (Exception ex)
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", ex.Message, "Ok");
            }
        }

        public async void OnClearButton()
        {
            // ClearAllTable reports its outcome as a bool, and the alert text follows that result.
            var success = await DatabaseInstance.DB.ClearAllTable();

            if (success)
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Database successfully cleared", "Ok");
            else
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Database clear failed", "Ok");
        }

        /// <summary>
        /// With toRoot, App.PopAll handles navigation and nothing is pushed. Otherwise the top
        /// modal is popped, and the given page, if any, is pushed in its place.
        /// </summary>
        private async void NavigateToPage(ContentPage page, bool toRoot = false)
        {
            if (toRoot)
            {
				App.PopAll();
                return;
            }

            await App.Navigation.PopModalAsync();

            if (page != null)
            {
                await App.Navigation.PushModalAsync(page);
            }    
        }
    }
}
