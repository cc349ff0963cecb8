/*
 * Texts are looked up by key in a fixed table of two languages. Initialize chooses the table from
 * the current UI culture, and GetString reads from whichever table was chosen last, with English
 * until Initialize runs.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ControllerApp.Localization
{
    /// <summary>
    /// Holds the interface texts of each LanguageSet and hands out those of the device's language.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Both inner tables hold the same 35 keys. A key added to only one of them shows as [key]
        /// in the other language. Keys are compared case-sensitively, so "ok" does not find "Ok".
        /// </summary>
        private static readonly Dictionary<LanguageSet, Dictionary<string, string>> _strings = new Dictionary<LanguageSet, Dictionary<string, string>>
        {
            [LanguageSet.enUS] = new Dictionary<string, string>
            {
                ["DataSource"] = "Data source", ["Device"] = "Device", ["Email"] = "Email",
                ["Geoloc"] = "Geolocation", ["GeolocZero"] = "The GPS position can't be read.",
                ["LoginErrorText"] = "No answer from the server. Check the connection.", ["Login"] = "Login",
                ["Meteorology"] = "Meteorology", ["Password"] = "Password", ["SafeBoatDevice"] = "Tracker device",
                ["Settings"] = "Settings", ["SkipBTConnect"] = "Skip Bluetooth connection", ["Username"] = "Username",
                ["WindDir"] = "Wind direction", ["WindSpd"] = "Wind speed",
                ["Back"] = "Back", ["BackToBT"] = "Back to the Bluetooth devices?", ["Center"] = "Center",
                ["ClearMOB"] = "Clear MOB", ["ClearMOBOk"] = "MOB cleared", ["COG"] = "COG", ["COGSOG"] = "COG / SOG",
                ["Compass"] = "Compass", ["Main"] = "Main", ["Map"] = "Map", ["MOB"] = "MOB", ["No"] = "No", ["Ok"] = "Ok",
                ["Refresh"] = "Refresh", ["Signout"] = "Sign out", ["SOG"] = "SOG", ["Target"] = "Target",
                ["Tilt"] = "Tilt", ["Wind"] = "Wind", ["Yes"] = "Yes"
            },
            [LanguageSet.huHU] = new Dictionary<string, string>
            {
                ["DataSource"] = "Adatforrás", ["Device"] = "Eszköz", ["Email"] = "Email",
                ["Geoloc"] = "Helymeghatározás", ["GeolocZero"] = "A GPS pozíció nem olvasható.",
                ["LoginErrorText"] = "A szerver nem válaszol. Ellenőrizd a kapcsolatot.", ["Login"] = "Belépés",
                ["Meteorology"] = "Meteorológia", ["Password"] = "Jelszó", ["SafeBoatDevice"] = "Követő eszköz",
                ["Settings"] = "Beállítások", ["SkipBTConnect"] = "Bluetooth kapcsolat kihagyása", ["Username"] = "Felhasználónév",
                ["WindDir"] = "Szélirány", ["WindSpd"] = "Szélsebesség",
                ["Back"] = "Vissza", ["BackToBT"] = "Vissza a Bluetooth eszközökhöz?", ["Center"] = "Középre",
                ["ClearMOB"] = "MOB törlése", ["ClearMOBOk"] = "MOB törölve", ["COG"] = "COG", ["COGSOG"] = "COG / SOG",
                ["Compass"] = "Iránytű", ["Main"] = "Főoldal", ["Map"] = "Térkép", ["MOB"] = "MOB", ["No"] = "Nem", ["Ok"] = "Ok",
                ["Refresh"] = "Frissítés", ["Signout"] = "Kilépés", ["SOG"] = "SOG", ["Target"] = "Cél",
                ["Tilt"] = "Dőlés", ["Wind"] = "Szél", ["Yes"] = "Igen"
            }
        };

        /// <summary>
        /// Only ever set to one of the two keys above, so the outer lookup in GetString always
        /// finds a table.
        /// </summary>
        private static LanguageSet _language = LanguageSet.enUS;

        public static void Initialize()
        {
            // "hu-HU" gives "hu" and so Hungarian; any other language, such as "de-DE", falls back
            // to English. The culture is read only here, so a later culture change needs another
            // call.
            _language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "hu" ? LanguageSet.huHU : LanguageSet.enUS;
        }

        public static string GetString(string key)
        {
            // A missing key gives "[key]", so an untranslated text shows up on screen instead of
            // throwing; a null key still throws from TryGetValue.
            return _strings[_language].TryGetValue(key, out var text) ? text : $"[{key}]";
        }
    }
}
