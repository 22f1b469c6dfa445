using System.Configuration;

namespace talnerex.SPS.Config
{
    public static class Provider
    {
        private static readonly ConfigSettings _settings = new ConfigSettings();

        public static ConfigSettings Settings
        {
            get { return _settings; }
        }
    }

    /// <summary>
    /// Settings read from the calling program's appSettings.
    /// </summary>
    public class ConfigSettings
    {
        public bool GetBoolean(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }
    }
}
