namespace CharacterBuilderUpdater.Properties {
    /// <summary>
    ///   The updater's settings; their values are in the app's config. UserName is the user's
    ///   own and is saved after a successful login.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Character Builder")]
        public string AppName {
            get {
                return ((string)(this["AppName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CharacterBuilder.exe")]
        public string LaunchApplicationPath {
            get {
                return ((string)(this["LaunchApplicationPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/updater/ad.rtf")]
        public string AD_URI {
            get {
                return ((string)(this["AD_URI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/updater/eula.rtf")]
        public string EULA_URI {
            get {
                return ((string)(this["EULA_URI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/updater/patchnotes.rtf")]
        public string PatchNotes_URI {
            get {
                return ((string)(this["PatchNotes_URI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/updater/info.html?app=CharacterBuilder")]
        public string InfoURL {
            get {
                return ((string)(this["InfoURL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2a1ddbc4-4503-4392-9548-d0010d1ba9b1")]
        public global::System.Guid ApplicationID {
            get {
                return ((global::System.Guid)(this["ApplicationID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CharBuilderFull")]
        public string PackageName {
            get {
                return ((string)(this["PackageName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/updates/CharBuilderFull/package.txt")]
        public string PackageURL {
            get {
                return ((string)(this["PackageURL"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserName {
            get {
                return ((string)(this["UserName"]));
            }
            set {
                this["UserName"] = value;
            }
        }
    }
}
