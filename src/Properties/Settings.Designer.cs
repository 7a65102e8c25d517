// Written by hand in the shape of the Visual Studio settings generator's output (Settings.settings).
namespace Ralvivia.PEXIP.Api.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080")]
        public string PublicAPIUri
        {
            get { return ((string)(this["PublicAPIUri"])); }
        }
    }
}
