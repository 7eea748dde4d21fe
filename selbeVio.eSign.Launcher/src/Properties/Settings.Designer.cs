namespace selbeVio.eSign.Launcher.Properties
{

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Readonly property for the object instance
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        // Number of seconds to wait for a print job to appear
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int MaxWaitSeconds
        {
            get
            {
                return ((int)(this["MaxWaitSeconds"]));
            }
        }

         // Number of seconds between checking the printer for a job
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CheckPrinterSeconds
        {
            get
            {
                return ((int)(this["CheckPrinterSeconds"]));
            }
        }

        // The printer name to use
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("selbeVio.eSign")]
        public string PrinterName
        {
            get
            {
                return ((string)(this["PrinterName"]));
            }
        }

        // The default application to open the print file with
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StartApplication
        {
            get
            {
                return ((string)(this["StartApplication"]));
            }
        }

        // The last application selected. Used to restore the application selection on restart
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastStartApplication
        {
            get
            {
                return ((string)(this["LastStartApplication"]));
            }
            set
            {
                this["LastStartApplication"] = value;
            }
        }
    }
}
