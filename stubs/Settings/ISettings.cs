// Stand-in for Xam.Plugins.Settings (package not served here): the v2 generic ISettings interface.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T), string fileName = null);
        bool AddOrUpdateValue<T>(string key, T value, string fileName = null);
    }
}
