/*
 * Provides one shared settings object whose read-only metrics service address comes from the
 * application config file, or from the built-in local default when the config names none.
 */
namespace ModToaster.Properties
{
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so access from several threads is serialized, and every
        /// caller of Default gets this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The metrics web service; a host program's .config can point it elsewhere.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8731/MetricsService.asmx")]
        public string MTMods_WebReference_MetricsService {
            get {
                // The indexer returns object and is keyed by the property's own name, so the key
                // must match it exactly and the cast is needed.
                return ((string)(this["MTMods_WebReference_MetricsService"]));
            }
        }
    }
}
