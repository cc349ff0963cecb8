/*
 * Enumerates two language identifiers, each named in locale-code form.
 */
namespace ControllerApp.Localization
{
    public enum LanguageSet
    {
        enUS,
        huHU
    }
}
