namespace selbeVio.eSign.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("selbeVio.eSign.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap add {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("add", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap cancel {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("cancel", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap complete {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("complete", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap document_view {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("document_view", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap forms {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("forms", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ok_check {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ok_check", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap remove {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("remove", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap sign_32x32 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sign_32x32", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap signature_dude {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("signature_dude", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap toolbar_background {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("toolbar_background", resourceCulture)));
            }
        }
    }
}
