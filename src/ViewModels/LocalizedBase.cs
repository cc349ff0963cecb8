/*
 * Supplies translated interface text as read-only string properties that pages bind to. Each
 * getter asks the localization manager for the string under a fixed key and returns whatever comes
 * back. Nothing is stored in the class, so every read fetches text again. Any view model that
 * derives from this class inherits the full set of labels and buttons.
 */
namespace Balloons.ViewModels
{
    /// <summary>
    /// Holds no fields of its own. All of its text comes from the localization manager when a
    /// property is read.
    /// </summary>
    public class LocalizedBase : ViewModelBase
    {
        /// <summary>
        /// Each getter calls GetString again on every read, so the text follows whichever language
        /// the manager holds at that moment. The key literal must match an entry in the
        /// localization resources. Renaming the property changes what bindings must use, but it
        /// leaves the key unchanged.
        /// </summary>
        public string DataSourceText { get { return ControllerApp.Localization.LocalizationManager.GetString("DataSource"); } }
        public string DeviceText { get { return ControllerApp.Localization.LocalizationManager.GetString("Device"); } }
        public string EmailText { get { return ControllerApp.Localization.LocalizationManager.GetString("Email"); } }
        /// <summary>
        /// Property name and key differ here. GeolocalizationText reads the key "Geoloc", and
        /// GeolocalizationZeroText reads "GeolocZero", so search by key when tracing a missing
        /// translation.
        /// </summary>
        public string GeolocalizationText { get { return ControllerApp.Localization.LocalizationManager.GetString("Geoloc"); } }
        public string GeolocalizationZeroText { get { return ControllerApp.Localization.LocalizationManager.GetString("GeolocZero"); } }
        /// <summary>
        /// The property name ends in TextText while the key is "LoginErrorText". Bindings must use
        /// the property name exactly as written.
        /// </summary>
        public string LoginErrorTextText { get { return ControllerApp.Localization.LocalizationManager.GetString("LoginErrorText"); } }
        public string LoginText { get { return ControllerApp.Localization.LocalizationManager.GetString("Login"); } }
        public string MeteorologyText { get { return ControllerApp.Localization.LocalizationManager.GetString("Meteorology"); } }
        public string PasswordText { get { return ControllerApp.Localization.LocalizationManager.GetString("Password"); } }
        public string SafeBoatDeviceText { get { return ControllerApp.Localization.LocalizationManager.GetString("SafeBoatDevice"); } }
        public string SettingsText { get { return ControllerApp.Localization.LocalizationManager.GetString("Settings"); } }
        public string SkipBTConnectText { get { return ControllerApp.Localization.LocalizationManager.GetString("SkipBTConnect"); } }
        public string UsernameText { get { return ControllerApp.Localization.LocalizationManager.GetString("Username"); } }
        /// <summary>
        /// The keys here are "WindDir" and "WindSpd", not the property names.
        /// </summary>
        public string WindDirectionText { get { return ControllerApp.Localization.LocalizationManager.GetString("WindDir"); } }
        public string WindSpeedText { get { return ControllerApp.Localization.LocalizationManager.GetString("WindSpd"); } }

        #region UI button strings
        /// <summary>
        /// Button captions follow the same pattern: one key per caption, looked up again on every
        /// read.
        /// </summary>
        public string BackText { get { return ControllerApp.Localization.LocalizationManager.GetString("Back"); } }
        public string BackToBTText { get { return ControllerApp.Localization.LocalizationManager.GetString("BackToBT"); } }
        public string CenterText { get { return ControllerApp.Localization.LocalizationManager.GetString("Center"); } }
        public string ClearMOBText { get { return ControllerApp.Localization.LocalizationManager.GetString("ClearMOB"); } }
        /// <summary>
        /// "ClearMOBOk" is a key separate from "ClearMOB", so each caption is translated
        /// independently.
        /// </summary>
        public string ClearMOBOkText { get { return ControllerApp.Localization.LocalizationManager.GetString("ClearMOBOk"); } }
        public string COGText { get { return ControllerApp.Localization.LocalizationManager.GetString("COG"); } }
        /// <summary>
        /// "COGSOG" is its own key. It is not built by joining the COG and SOG strings, so all
        /// three need entries.
        /// </summary>
        public string COGSOGText { get { return ControllerApp.Localization.LocalizationManager.GetString("COGSOG"); } }
        public string CompassText { get { return ControllerApp.Localization.LocalizationManager.GetString("Compass"); } }
        public string MainText { get { return ControllerApp.Localization.LocalizationManager.GetString("Main"); } }
        public string MapText { get { return ControllerApp.Localization.LocalizationManager.GetString("Map"); } }
        public string MOBText { get { return ControllerApp.Localization.LocalizationManager.GetString("MOB"); } }
        public string NoText { get { return ControllerApp.Localization.LocalizationManager.GetString("No"); } }
        public string OkText { get { return ControllerApp.Localization.LocalizationManager.GetString("Ok"); } }
        public string RefreshText { get { return ControllerApp.Localization.LocalizationManager.GetString("Refresh"); } }
        public string SignoutText { get { return ControllerApp.Localization.LocalizationManager.GetString("Signout"); } }
        public string SOGText { get { return ControllerApp.Localization.LocalizationManager.GetString("SOG"); } }
        public string TargetText { get { return ControllerApp.Localization.LocalizationManager.GetString("Target"); } }
        public string TiltText { get { return ControllerApp.Localization.LocalizationManager.GetString("Tilt"); } }
        public string WindText { get { return ControllerApp.Localization.LocalizationManager.GetString("Wind"); } }
        public string YesText { get { return ControllerApp.Localization.LocalizationManager.GetString("Yes"); } }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
