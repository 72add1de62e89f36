using System.Linq;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts a new phone with the app and types what a member would; it reads what the phone prints.
    /// </summary>
    public class PhoneTests
    {
        /// <summary>
        /// Expected request lines are built from this prefix, because the browser prints the full
        /// URL of each load.
        /// </summary>
        private const string Portal = "https://www.loyalty-portal.example/portal/";
        private readonly Phone phone = new Phone();

        /// <summary>
        /// Runs the commands one at a time, in order, and joins their output, so the result holds a
        /// screen after every command.
        /// </summary>
        private string Do(params string[] commands) => string.Concat(commands.Select(phone.Do));

        /// <summary>
        /// The first tap follows the landing page's Log in link; the fields are found by the ids
        /// email and password of the portal's form, and the second tap hits that form's Log in
        /// button.
        /// </summary>
        private string LogIn(string email = "ann@example.com", string password = "ann123") =>
            Do("tap Log in", "type email " + email, "type password " + password, "tap Log in");

        /// <summary>
        /// Null when the key was not set since the last Phone was built.
        /// </summary>
        private static string Stored(string key) => SecureStorage.GetAsync(key).Result;

        /// <summary>
        /// Keeps only the last screen block, so after several commands only the final command's
        /// screen is searched.
        /// </summary>
        private static string Screen(string printed) => printed.Substring(printed.LastIndexOf("----- screen -----"));

        [Fact]
        public void StartShowsTheLandingPage()
        {
            var screen = Screen(Do(string.Empty));
            Assert.Contains("web https://www.loyalty-app.example/app/landing.action?srcApp=Android", screen);
            Assert.Contains("[link Log in]", screen);
        }

        [Fact]
        public void LogInRemembersTheMember()
        {
            // Logging on redirects to the home page, which shows the first member's 500 points.
            Assert.Contains("Points balance: 500", Screen(LogIn()));
            Assert.Equal("ann@example.com", Stored("username"));
            Assert.Equal("ann123", Stored("password"));
            Assert.Equal("true", Stored("isLoggedIn"));
        }

        [Fact]
        public void WrongPasswordStoresNothing()
        {
            Assert.Contains("Wrong email or password.", Screen(LogIn(password: "nope")));
            Assert.Null(Stored("username"));
            Assert.Null(Stored("isLoggedIn"));
        }

        [Fact]
        public void HomePageRegistersThePhoneWithTheMembersPaxId()
        {
            var printed = LogIn("bob@example.com", "bob123");
            // The token was set by the Phone constructor; 100877 is the second member's PaxId in
            // the portal, and the line must appear exactly once.
            var line = "portal: registered device " + ContractorRewards.Constants.AppConstants.DeviceToken + " type Android status A for pax 100877";
            Assert.Single(printed.Split('\n'), l => l.Trim() == line);
        }

        [Fact]
        public void LogOutForgetsTheMember()
        {
            LogIn();
            // The portal's logout removes the session and redirects to landing.action.
            Assert.Contains("Welcome to the loyalty portal", Screen(Do("tap Log out")));
            Assert.Null(Stored("username"));
            Assert.Null(Stored("isLoggedIn"));
        }

        [Fact]
        public void FingerprintLogsTheRememberedMemberBackIn()
        {
            LogIn();
            // Restart drops the session cookie but keeps SecureStorage, which only the Phone
            // constructor clears, so the remembered credentials survive.
            Assert.Contains("fingerprint Login: Authenticate into the system", Do("restart", "tap My account"));
            var printed = Do("touch");
            Assert.Contains("POST " + Portal + "logon.action", printed);
            Assert.Contains("Points balance: 500", Screen(printed));
            Assert.Equal("ann@example.com", Stored("username"));
            Assert.Equal("true", Stored("isLoggedIn"));
        }

        [Fact]
        public void FailedAutoLoginIsNotTriedAgain()
        {
            LogIn();
            // The stored password no longer matches the portal, so the remembered log-on is
            // refused.
            SecureStorage.SetAsync("password", "changed-on-the-portal").Wait();
            Assert.Contains("Wrong email or password.", Do("restart", "tap Log in"));
            // After a second restart the test expects no log-on POST at all.
            Assert.DoesNotContain("POST", Do("restart", "tap Log in"));
        }

        [Fact]
        public void CancelledFingerprintSubmitsNothing()
        {
            LogIn();
            Do("restart", "tap My account");
            // Cancel answers the pending prompt as not authenticated.
            var printed = Do("cancel");
            Assert.DoesNotContain("POST", printed);
            Assert.Contains("web " + Portal + "landing.action?srcApp=IOS", printed);
        }

        [Fact]
        public void EnterCodeLinkIsLoadedWithSrcApp()
        {
            LogIn();
            var printed = Do("tap Enter code");
            // The expected query follows the '#', so it sits in the fragment; the portal matches
            // only the path, so entercode.action is still served.
            Assert.Contains("GET " + Portal + "entercode.action#?srcApp=IOS", printed);
            Assert.Contains("[field rc: ]", printed);
        }

        [Fact]
        public void AboutBlankGoesHome()
        {
            LogIn();
            var printed = Do("tap Enter code", "tap Back");
            // The browser prints a GET line before each load that is not cancelled, about:blank
            // included, so its absence means the Navigating handler cancelled it.
            Assert.DoesNotContain("GET about:blank", printed);
            Assert.Contains("web " + Portal + "home.action", Screen(printed));
        }

        [Fact]
        public void ScanCodeOpensTheScanner()
        {
            LogIn();
            var screen = Screen(Do("tap Scan code"));
            Assert.Contains("[camera: scanning]", screen);
            Assert.Contains("[button Close]", screen);
            // Each shown web view prints a web line, so none is visible while scanning.
            Assert.DoesNotContain("web ", screen);
        }

        [Fact]
        public void ScannedQrCodeAwardsPoints()
        {
            LogIn();
            var printed = Do("tap Scan code", "scan " + Portal + "scancode.action?rc=QR100");
            // The loading text was set when the request was made; QR100 is worth 100 points, so
            // 500 becomes 600.
            Assert.Contains("GET " + Portal + "scancode.action?rc=QR100&src=ANDROID&tsource=ANDRQR  (loading: Processing scan, Please wait..)", printed);
            var screen = Screen(printed);
            Assert.Contains("Status\nPoints awarded-100\nYour balance-600\n[button Close]", screen);
            Assert.Contains("Points balance: 600", screen);
            Assert.DoesNotContain("loading", screen);
        }

        [Fact]
        public void ClaimedAndUnknownCodesShowTheError()
        {
            LogIn();
            Do("tap Scan code", "scan " + Portal + "scancode.action?rc=QR100", "tap Close");
            // Claimed codes are kept per Portal, so a second QR100 is refused; NOPE is no reward
            // code and the balance stays 600.
            Assert.Contains("This code has already been claimed.", Do("tap Scan code", "scan " + Portal + "scancode.action?rc=QR100"));
            var screen = Screen(Do("tap Close", "tap Scan code", "scan " + Portal + "scancode.action?rc=NOPE"));
            Assert.Contains("This code is not valid.", screen);
            Assert.Contains("Points balance: 600", screen);
        }

        [Fact]
        public void ScannedCodabarCodeAwardsPoints()
        {
            LogIn();
            // The format word is parsed ignoring case, so codabar selects CODABAR; this code is
            // worth 50 points.
            var printed = Do("tap Scan code", "scan 40012345 codabar");
            Assert.Contains("GET " + Portal + "scancode.action?rc=40012345&src=ANDROID&tsource=ANDRBAR", printed);
            Assert.Contains("Points awarded-50", Screen(printed));
        }

        [Fact]
        public void EmptyScanShowsTheAlert()
        {
            LogIn();
            // With no text after scan, the camera sees an empty string as a QR code.
            var printed = Do("tap Scan code", "scan");
            Assert.Contains("alert Alert: Scanned Code is empty!", Screen(printed));
            Assert.DoesNotContain("scancode.action", printed);
            Assert.DoesNotContain("alert", Do("ok"));
        }

        [Fact]
        public void CloseOpensTheEnterCodePage()
        {
            LogIn();
            var screen = Screen(Do("tap Scan code", "tap Close"));
            Assert.Contains("web " + Portal + "entercode.action?srcApp=IOS#", screen);
            Assert.DoesNotContain("[camera", screen);
        }

        [Fact]
        public void CodeEnteredByHandAwardsPoints()
        {
            LogIn();
            // QR250 is worth 250, so the balance goes from 500 to 750.
            Assert.Contains("Points awarded-250\nYour balance-750", Screen(Do("tap Enter code", "type rc QR250", "tap Submit")));
        }

        [Fact]
        public void CloseShutsThePopup()
        {
            LogIn();
            Do("tap Enter code", "type rc QR250", "tap Submit");
            Assert.DoesNotContain("Status", Do("tap Close"));
        }
    }
}
