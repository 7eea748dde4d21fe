namespace selbeVio.eSign.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        // Whether the client updates itself and handles the installer's events
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoUpdate
        {
            get
            {
                return ((bool)(this["AutoUpdate"]));
            }
        }

        // The server the client last connected to
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastServerUrl
        {
            get
            {
                return ((string)(this["LastServerUrl"]));
            }
            set
            {
                this["LastServerUrl"] = value;
            }
        }

        // The client id the licence check last returned
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ClientID
        {
            get
            {
                return ((int)(this["ClientID"]));
            }
            set
            {
                this["ClientID"] = value;
            }
        }

        // The form set last chosen in SelectFormSetForm
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastFormSet
        {
            get
            {
                return ((int)(this["LastFormSet"]));
            }
            set
            {
                this["LastFormSet"] = value;
            }
        }

        // The form set group last chosen in SelectFormSetForm
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastFormSetGroup
        {
            get
            {
                return ((int)(this["LastFormSetGroup"]));
            }
            set
            {
                this["LastFormSetGroup"] = value;
            }
        }
    }
}
