/*
 * Holds shared app-wide values as public static fields that other code reads and assigns. Device
 * token, notification flag and participant id start empty or false and are set at run time; the
 * rest are fixed portal endpoints.
 */
namespace ContractorRewards.Constants
{
    public static class AppConstants
    {
        #region LIVE URLs for Login/Signup


        public static string DeviceToken = string.Empty;
        public static bool isDeviceEnabledForNotification = false;

        //Live Server - Scanner URLs
        public static string scannerApiurl = "https://www.loyalty-portal.example/portal/scancode.action?rc=";
        public static string scannerLandingUrl = "https://www.loyalty-portal.example/portal/entercode.action?srcApp=IOS#";
        public static string NodefineAction = "https://www.loyalty-portal.example/portal/nodefine.action?scan=true";
        public static string HomeUrl = "https://www.loyalty-portal.example/portal/home.action";
        /// <summary>
        /// A composite format string whose four placeholders take, in order, the device id, device
        /// type, status and pax id, for example through string.Format.
        /// </summary>
        public static string RegisterDeviceTokenAction = "https://www.loyalty-portal.example/portal/registerDevice.action?deviceid={0}&devicetype={1}&status={2}&paxid={3}";
        public static string userPaxID = string.Empty;
        public static string appLandingURL = "https://www.loyalty-portal.example/portal/landing.action?srcApp=IOS";
        public static string LogonURL = "https://www.loyalty-portal.example/portal/logon.action";
        public static string LoginURL = "https://www.loyalty-portal.example/portal/login.action";


        #endregion LIVE URL's

    }
}
