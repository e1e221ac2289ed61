/*
 * Gives the application read-only, application-scoped configuration through one shared,
 * thread-synchronized instance reached through Default. The one setting shown looks up a web
 * service URL by its key and falls back to the declared default value when configuration supplies
 * none.
 */
namespace CatalogJobProcessor.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so access from several threads is serialized; it is
        /// created once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ALServices/ALInfrastructureWS.asmx")]
        public string CatalogJobProcessor_ALInfrastuctureWS_InfrastructureService {
            get {
                // The indexer key must equal the property name exactly, or the lookup fails;
                // application scope gives the property no setter.
                return ((string)(this["CatalogJobProcessor_ALInfrastuctureWS_InfrastructureService"]));
            }
        }
    }
}
