namespace Atd1Agent.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Atd1Agent.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string WaitTakeFace {
            get {
                return ResourceManager.GetString("WaitTakeFace", resourceCulture);
            }
        }
        
        internal static string StartTakeFaceMessage {
            get {
                return ResourceManager.GetString("StartTakeFaceMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmRegistFace {
            get {
                return ResourceManager.GetString("ConfirmRegistFace", resourceCulture);
            }
        }
        
        internal static string RegistFaceErrorMessage {
            get {
                return ResourceManager.GetString("RegistFaceErrorMessage", resourceCulture);
            }
        }
        
        internal static string RegistFaceErrorTitle {
            get {
                return ResourceManager.GetString("RegistFaceErrorTitle", resourceCulture);
            }
        }
    }
}
