namespace ws.velbeto.com.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DosProtection {
            get {
                return ((bool)(this["DosProtection"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int DosReqCounterMinutes {
            get {
                return ((int)(this["DosReqCounterMinutes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("provider/scmrest")]
        public string ProviderApiPath {
            get {
                return ((string)(this["ProviderApiPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("umg/routerapi")]
        public string RouterApiPath {
            get {
                return ((string)(this["RouterApiPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Debug {
            get {
                return ((bool)(this["Debug"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1:8000")]
        public string UmgApiHostPort {
            get {
                return ((string)(this["UmgApiHostPort"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int DefaultMaxSplitSms {
            get {
                return ((int)(this["DefaultMaxSplitSms"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DefaultForceUtf8 {
            get {
                return ((bool)(this["DefaultForceUtf8"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("240")]
        public int DefaultValidMin {
            get {
                return ((int)(this["DefaultValidMin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ApiAccessUser {
            get {
                return ((string)(this["ApiAccessUser"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ApiAccessPw {
            get {
                return ((string)(this["ApiAccessPw"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProviderUser {
            get {
                return ((string)(this["ProviderUser"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProviderPw {
            get {
                return ((string)(this["ProviderPw"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("c:\\velbeto")]
        public string UmgRootPath {
            get {
                return ((string)(this["UmgRootPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http" +
            "://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSche" +
            "ma\">\r\n" +
            "  <string>0041790000076;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000077;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000078;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000079;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000080;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000081;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000082;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000083;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000084;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000085;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000086;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000087;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000088;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000089;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000090;10.89.40.134:8000</string>\r\n" +
            "  <string>0041790000091;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000092;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000093;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000094;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000095;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000096;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000097;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000098;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000099;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000100;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000101;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000102;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000103;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000104;10.89.40.135:8000</string>\r\n" +
            "  <string>0041790000105;10.89.40.135:8000</string>\r\n" +
            "</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection PoolNodeRouting {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PoolNodeRouting"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string SmtpServer {
            get {
                return ((string)(this["SmtpServer"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2525")]
        public int SmtpPort {
            get {
                return ((int)(this["SmtpPort"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<no subject>")]
        public string Sms2MailDefSubject {
            get {
                return ((string)(this["Sms2MailDefSubject"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ElasticSearchEnable {
            get {
                return ((bool)(this["ElasticSearchEnable"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SMS")]
        public string Sms2MailFromDisplay {
            get {
                return ((string)(this["Sms2MailFromDisplay"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("18")]
        public int DefaultDlr {
            get {
                return ((int)(this["DefaultDlr"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MailDnsCheck {
            get {
                return ((bool)(this["MailDnsCheck"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("no-reply@relay.example")]
        public string SmtpFrom {
            get {
                return ((string)(this["SmtpFrom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("$number@relay.example")]
        public string Sms2MailReplyTo {
            get {
                return ((string)(this["Sms2MailReplyTo"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api-{la}.provider.example/e2s/v1")]
        public string DefaultProviderUrl {
            get {
                return ((string)(this["DefaultProviderUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12345")]
        public string DefaultLargeAccount {
            get {
                return ((string)(this["DefaultLargeAccount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxSpConections {
            get {
                return ((int)(this["MaxSpConections"]));
            }
        }
    }
}
