/*
 * Holds process-wide state that the windows and services share: backend base addresses, working
 * folders, the signed-in user's profile and traffic figures, the chosen server and protocol,
 * references to the open windows, and the key names of backend replies. Every member is static, so
 * a value set by one window is at once visible to every other reader. The working folders are not
 * stored; they are rebuilt from the current directory on each read. Most fields start at fixed
 * defaults when the class is first touched, and the rest stay null or zero until assigned.
 */
using System.Collections.Generic;
using System.Windows.Interop;
using Ikev2VPN.Views;
using System.Windows;
using Ikev2VPN.Login;
using Ikev2VPN.ViewModels;
using Ikev2VPN.V2ray;
using System.IO;

namespace Ikev2VPN.Global
{
    public static class Globals
    {
     
        /// <summary>
        /// Five fallback base addresses, each ending with a slash; the first is also the fallback
        /// for APP_SERVER_URL.
        /// </summary>
        public const string BACKUP_SERVER_URL1 = "https://www1.vpn-backend.example/";
        public const string BACKUP_SERVER_URL2 = "https://www2.vpn-backend.example/";
        public const string BACKUP_SERVER_URL3 = "https://www4.vpn-mirror.example/";
        public const string BACKUP_SERVER_URL4 = "https://www5.vpn-backend-alt.example/";
        public const string BACKUP_SERVER_URL5 = "http://203.0.113.55/";

        /// <summary>
        /// Computed on every read from the process's current directory, so changing the current
        /// directory moves all three paths; the separator is a Windows backslash.
        /// </summary>
        public static string FolderPath => System.IO.Directory.GetCurrentDirectory() + "\\VPN";
        public static string TapPath => System.IO.Directory.GetCurrentDirectory() + "\\Tap";
        public static string TempPath => System.IO.Directory.GetCurrentDirectory() + "\\Temp";
        /// <summary>
        /// Plain fields that start as null until assigned.
        /// </summary>
        public static string FILE_PATH;
        public static string FILE_FULL_PATH;

        /// <summary>
        /// Windows versions are kept as text, so they must be compared as strings.
        /// </summary>
        public const string WIN_7 = "7";
        public const string WIN_8 = "8";
        // data process
        public static int responseStatus { get; set; }
        // page process
        public static int PAGE_CURRENT { get; set; }
        /// <summary>
        /// The signed-in user's profile starts at 0 or null and stays that way until it is
        /// assigned.
        /// </summary>
        public static int userID { get; set; }
        public static string userEmail { get; set; }
        public static string userName { get; set; }
        public static string userPassword { get; set; }
        public static int userLevel { get; set; }
        public static string userToken { get; set; }
        /// <summary>
        /// Traffic amounts are int, so each can hold at most int.MaxValue (2,147,483,647).
        /// </summary>
        public static int userDownAmount { get; set; }
        public static int userUpAmount { get; set; }
        public static int userRealTimeDownAmount { get; set; }
        public static int userRealTimeUpAmount { get; set; }
        public static string userIP { get; set; }
        public static string userExpiredDate { get; set; }
        public static string noticeContentEn { get; set; }
        public static string noticeContentKr { get; set; }
        public static string noticeUrl { get; set; }
        public static int noticeID { get; set; }
        public static string LocalIP { get; set; }
        public static string V2rayTrojanConfig { get; set; }
        public static string V2rayVmessConfig { get; set; }
        public static bool IsConnected { get; set; }
        public static bool IsConnecting { get; set; }
        public const int VPN_CONNECT_LIMIT_TIME = 20;

        /// <summary>
        /// These flags are mutable fields that start false, not constants.
        /// </summary>
        public static bool IsTest = false;
        public static bool IsKorean = false;

        /// <summary>
        /// App identity values are plain static fields rather than const, so they can be reassigned
        /// at run time and are not copied into callers when they are compiled.
        /// </summary>
        public static string APP_VERSION = "2.4.0";
        public static string APP_NAME = "VELBERA";
        public static string SYSTEM_VERSION = "";
        public static string PLATFORM_WINDOWS = "3";
        public static string APP_SHARED_KEY = "YOUR_APP_SHARED_KEY";
        public static string INSTALL_TIME = "";
        public static bool IsWindows11 = false;

        public static int serverIndex=0;
        /// <summary>
        /// Starts from ServerUrl in the app's config (appSettings), or BACKUP_SERVER_URL1 when that
        /// is absent; serverIndex starts at 0.
        /// </summary>
        public static string APP_SERVER_URL = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"] ?? BACKUP_SERVER_URL1;
        /// <summary>
        /// Starts false.
        /// </summary>
        public static bool isLowVersion = false;

        /// <summary>
        /// One shared SysProxy, created by the static initializer when Globals is first used.
        /// </summary>
        public static SysProxy Proxy = new SysProxy();

        /// <summary>
        /// The window references start null; some setters are internal, so only this assembly can
        /// replace those, while MainViewModel, Communication, SettingWindow and SupportWindow have
        /// public setters.
        /// </summary>
        public static SplashWindow SplashWindow { get; internal set; }
        public static LoginWindow LoginWindow { get; internal set; }
        public static MainWindow MainWindow { get; internal set; }
        public static RegisterWindow RegisterWindow { get; internal set; }
        public static VerifyEmailWindow VerifyEmailWindow { get; internal set; }
        public static MainViewModel MainViewModel { get; set; }
        public static Communication Communication { get; set; }
        public static ServerWindow ServerWindow { get; internal set; }
        public static SettingWindow SettingWindow { get; set; }
        public static SupportWindow SupportWindow { get; set; }

        /// <summary>
        /// Shared helper instances, each created once by the static initializer.
        /// </summary>
        public static VersionHelper VersionHelper = new VersionHelper();
        public static PortFormat PortFormat = new PortFormat();
        /// <summary>
        /// The selected-server fields start as empty strings rather than null, and isAutoServer
        /// starts true.
        /// </summary>
        public static string v2rayActID = "";
        public static bool isAutoServer = true;
        public static string selectedServerName = "";
        public static string selectedServerId = "";
        public static string selectedProtocol = "";
        public static string selectedIP="";

        public static bool confirmFirstCheck = false;

        /// <summary>
        /// Protocol names differ in case ("OpenVPN" against upper case for the rest), so ordinal
        /// comparisons must match them exactly.
        /// </summary>
        public static string PROTOCOL_IKEV2 = "IKEV2";
        public static string PROTOCOL_L2TP = "L2TP";
        public static string PROTOCOL_PPTP = "PPTP";
        public static string PROTOCOL_SSTP = "SSTP";
        public static string PROTOCOL_OPENVPN = "OpenVPN";
        public static string PROTOCOL_V2RAY = "V2RAY";

        /// <summary>
        /// Result codes are static fields, not const, so they cannot be used as case labels in a
        /// switch; compare them with if instead.
        /// </summary>
        public static int RESULT_SUCCESS = 200;
        public static int RESULT_FAILED = 401;
        public static int RESULT_USE_ACCOUNT = 402;
        public static int RESULT_NO_DATA = 403;
        public static int RESULT_EXPIRED = 404;
        public static int RESULT_USER_EXIST = 405;

        /// <summary>
        /// Page identifiers run from 11 to 18, one per page with no value shared.
        /// </summary>
        public static int PAGE_SPLASH = 11;
        public static int PAGE_LOGIN = 12;
        public static int PAGE_REGISTER = 13;
        public static int PAGE_MAIN = 14;
        public static int PAGE_SETTING = 15;
        public static int PAGE_SERVER = 16;
        public static int PAGE_SUPPORT = 17;
        public static int PAGE_VERIFY_EMAIL = 18;

        /// <summary>
        /// Two distinct connection status values.
        /// </summary>
        public static int STATUS_CONNECTED = 888;
        public static int STATUS_DISCONNECTED = 666;

        /// <summary>
        /// Starts false until a login sets it.
        /// </summary>
        public static bool IsLogin = false;

        public static long VPNConnectCheckInterval = 1;
        public static bool IsSelected = false;
        /// <summary>
        /// The lists and location objects start empty rather than null, so callers can add to them
        /// or enumerate them without null checks.
        /// </summary>
        public static List<LocationData> ServerLocations = new List<LocationData>();
        public static List<Route> ChinaIPs = new List<Route>();
        public static LocationData SelectedLocation = new LocationData();
        public static LocationData EmIKEv2Server = new LocationData();
        public static LocationData EmOpenVPNServer = new LocationData();
        public static LocationData OptLocation = new LocationData();
        /// <summary>
        /// A single V2RayProcess instance shared by all callers.
        /// </summary>
        public static V2RayProcess v2Ray = new V2RayProcess();

        /// <summary>
        /// Keys of the JSON replies the backend sends.
        /// </summary>
        public const string STR_STATUS = "status";
        public const string STR_DATA = "data";
        public const string STR_ID = "id";
        public const string STR_HMAIL = "hmail";
        public const string STR_HYID = "hyid";
        public const string STR_LASTDATE = "lastdate";
        public const string STR_OUTDATE = "outdate";
        public const string STR_INDATE = "indate";
        public const string STR_TOUTDATE = "toutdate";
        public const string STR_USERIP = "userip";
        public const string STR_TOKEN = "token";
        public const string STR_NOTICE = "notice";
        public const string STR_CONTENT_EN = "content_en";
        public const string STR_CONTENT_KR = "content_kr";
        public const string STR_URL = "url";
        public const string STR_ROUTE = "route";
        /// <summary>
        /// These key names are const, so their text is copied into each caller when it is compiled.
        /// </summary>
        public const string STR_VERSION = "version";
        public const string STR_IPNAME = "ipname";
        public const string STR_IP = "ip";
        public const string STR_PROTOCOL = "protocol";
        public const string STR_COUNTRY = "country";
        public const string STR_CONFIG = "config";
        public const string STR_PORT = "port";
    }



}
