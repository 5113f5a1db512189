/*
 * Handler types for config loads, setting updates and language loads, each with its own argument
 * type.
 */
namespace AlvoTro.Config
{
    public delegate void ConfigLoadedEventHandler(object sender, ConfigLoadedEventArgs args);
    public delegate void ConfigSettingUpdatedEventHandler(object sender, ConfigSettingUpdatedEventArgs args);
    public delegate void LanguageEventHandler(object sender, LanguageLoadedEventArgs args);
}
