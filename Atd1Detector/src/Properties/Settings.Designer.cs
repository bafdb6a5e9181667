namespace Atd1Detector.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TargetClaheSetting {
            get {
                return ((bool)(this["TargetClaheSetting"]));
            }
            set {
                this["TargetClaheSetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DictionaryClaheSetting {
            get {
                return ((bool)(this["DictionaryClaheSetting"]));
            }
            set {
                this["DictionaryClaheSetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double MinFaceWidthRate {
            get {
                return ((double)(this["MinFaceWidthRate"]));
            }
            set {
                this["MinFaceWidthRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int RetentionSeconds {
            get {
                return ((int)(this["RetentionSeconds"]));
            }
            set {
                this["RetentionSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.3")]
        public double PeepRate {
            get {
                return ((double)(this["PeepRate"]));
            }
            set {
                this["PeepRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double ExistRate {
            get {
                return ((double)(this["ExistRate"]));
            }
            set {
                this["ExistRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double SpoofRate {
            get {
                return ((double)(this["SpoofRate"]));
            }
            set {
                this["SpoofRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double LeaveRate {
            get {
                return ((double)(this["LeaveRate"]));
            }
            set {
                this["LeaveRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.7")]
        public double MinFaceSimilarity {
            get {
                return ((double)(this["MinFaceSimilarity"]));
            }
            set {
                this["MinFaceSimilarity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.73")]
        public double MinTrackingSimilarity {
            get {
                return ((double)(this["MinTrackingSimilarity"]));
            }
            set {
                this["MinTrackingSimilarity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableProbModel {
            get {
                return ((bool)(this["EnableProbModel"]));
            }
            set {
                this["EnableProbModel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableTracking {
            get {
                return ((bool)(this["EnableTracking"]));
            }
            set {
                this["EnableTracking"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.73961285742751881")]
        public double ProbModelCrossPoint {
            get {
                return ((double)(this["ProbModelCrossPoint"]));
            }
            set {
                this["ProbModelCrossPoint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-0.8868126803116354")]
        public double BetaDistShiftValue {
            get {
                return ((double)(this["BetaDistShiftValue"]));
            }
            set {
                this["BetaDistShiftValue"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUsePrivateDistFlag {
            get {
                return ((bool)(this["IsUsePrivateDistFlag"]));
            }
            set {
                this["IsUsePrivateDistFlag"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double PrivateExistAlpha {
            get {
                return ((double)(this["PrivateExistAlpha"]));
            }
            set {
                this["PrivateExistAlpha"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double PrivateExistBeta {
            get {
                return ((double)(this["PrivateExistBeta"]));
            }
            set {
                this["PrivateExistBeta"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double PrivateFaundAlpha {
            get {
                return ((double)(this["PrivateFaundAlpha"]));
            }
            set {
                this["PrivateFaundAlpha"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double PrivateFaundBeta {
            get {
                return ((double)(this["PrivateFaundBeta"]));
            }
            set {
                this["PrivateFaundBeta"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9")]
        public double GeneralExistAlpha {
            get {
                return ((double)(this["GeneralExistAlpha"]));
            }
            set {
                this["GeneralExistAlpha"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double GeneralExistBeta {
            get {
                return ((double)(this["GeneralExistBeta"]));
            }
            set {
                this["GeneralExistBeta"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double GeneralFaundAlpha {
            get {
                return ((double)(this["GeneralFaundAlpha"]));
            }
            set {
                this["GeneralFaundAlpha"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double GeneralFaundBeta {
            get {
                return ((double)(this["GeneralFaundBeta"]));
            }
            set {
                this["GeneralFaundBeta"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.71")]
        public double PostProbThreshold {
            get {
                return ((double)(this["PostProbThreshold"]));
            }
            set {
                this["PostProbThreshold"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("低")]
        public string SimpleDetectionLevel {
            get {
                return ((string)(this["SimpleDetectionLevel"]));
            }
            set {
                this["SimpleDetectionLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("低")]
        public string SimpleCertificationLevel {
            get {
                return ((string)(this["SimpleCertificationLevel"]));
            }
            set {
                this["SimpleCertificationLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("低")]
        public string SimpleDeterminationSpeed {
            get {
                return ((string)(this["SimpleDeterminationSpeed"]));
            }
            set {
                this["SimpleDeterminationSpeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DetectFaceSkinRatio {
            get {
                return ((double)(this["DetectFaceSkinRatio"]));
            }
            set {
                this["DetectFaceSkinRatio"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double TrackingResetSkinRatio {
            get {
                return ((double)(this["TrackingResetSkinRatio"]));
            }
            set {
                this["TrackingResetSkinRatio"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.3")]
        public double TrackingResetHistDistance {
            get {
                return ((double)(this["TrackingResetHistDistance"]));
            }
            set {
                this["TrackingResetHistDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Low")]
        public string FPS {
            get {
                return ((string)(this["FPS"]));
            }
            set {
                this["FPS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Camera {
            get {
                return ((string)(this["Camera"]));
            }
            set {
                this["Camera"] = value;
            }
        }
    }
}
