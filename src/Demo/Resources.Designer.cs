namespace Demo {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public static class Resources {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static Resources() {
            _resourceManager = new global::System.Resources.ResourceManager("Demo.Resources", typeof(Resources).Assembly);
        }

        public static string PersonNameDescription {
            get {
                return _resourceManager.GetString("PersonNameDescription");
            }
        }
        
        public static string PersonNameLabel {
            get {
                return _resourceManager.GetString("PersonNameLabel");
            }
        }
        
        public static string PersonNameNullDisplayText {
            get {
                return _resourceManager.GetString("PersonNameNullDisplayText");
            }
        }
        
        public static string PersonBirthdayDescription {
            get {
                return _resourceManager.GetString("PersonBirthdayDescription");
            }
        }
        
        public static string PersonBirthdayLabel {
            get {
                return _resourceManager.GetString("PersonBirthdayLabel");
            }
        }
        
        public static string PersonBirthdayNullDisplayText {
            get {
                return _resourceManager.GetString("PersonBirthdayNullDisplayText");
            }
        }
        
        public static string PersonDepartmentDescription {
            get {
                return _resourceManager.GetString("PersonDepartmentDescription");
            }
        }
        
        public static string PersonDepartmentLabel {
            get {
                return _resourceManager.GetString("PersonDepartmentLabel");
            }
        }
        
        public static string PersonDepartmentNullDisplayText {
            get {
                return _resourceManager.GetString("PersonDepartmentNullDisplayText");
            }
        }
    }
}
