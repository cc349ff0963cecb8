/*
 * Backs the login screen. Initialize asks for storage permission and then location permission. A
 * login attempt either opens the Bluetooth page or shows an error through the bindable ErrorText.
 */
using Xamarin.Essentials;
using System;
using System.Text;
using SimpleJSON;
using Balloons.Database;
using Balloons.Model;
using Balloons.Utilities;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using System.Security.Cryptography;
using Xamarin.Forms;
using ControllerApp.Localization;

namespace Balloons.ViewModels
{
    public class LoginViewModel : LocalizedBase
    {
        private string _errorText;

        public void Initialize()
        {
            this.CheckPermissions();
        }

        /// <summary>
        /// Each permission is requested only when it is not already granted. The outcome of a
        /// request does not change what this method does next.
        /// </summary>
        private async void CheckPermissions()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
            }

            var status2 = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status2 != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
            }
        }

        public async void OnLoginButtonClicked(string username, string password)
        {
            var result = await Network.Login(username, password);
            // Status 0 means success. The Bluetooth page is then pushed without animation on top
            // of this one.
            if (result.Status == 0)
            {
                await App.Navigation.PushModalAsync(new UI.BluetoothPage(), false);
            }
            else
            {
                // The error code NR is replaced by localized text; any other error string is shown
                // as returned.
                if (result.Error == "NR")
                {
                    this.ErrorText = LocalizationManager.GetString("LoginErrorText");
                }
                else
                {
                    this.ErrorText = result.Error;
                }
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { this.Set(this, ref _errorText, value, "ErrorText"); }
        }
    }
}
