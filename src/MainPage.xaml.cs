/*
 * Hosts a web site in a Xamarin.Forms WebView and adds native barcode scanning, fingerprint-gated
 * re-login and push-token registration around it. Most logic runs in contractorWeb's navigation
 * events: Navigating saves the login form's fields and rewrites some URLs, and Navigated replays
 * saved credentials, parses scan responses and reads the user's pax ID on the home page. A ZXing
 * scan produces a code that is appended to a scanner URL. The JSON that the scanner URL returns is
 * parsed by ReadScanResponse and shown in a ResultPopup. SecureStorage holds the isLoggedIn flag
 * and the username and password that both handlers share.
 */
using Acr.UserDialogs;
using ContractorRewards.Constants;
using ContractorRewards.Interface;
using ContractorRewards.Model;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace ContractorRewards
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        private bool _isScanning;
        /// <summary>
        /// Platform tag, IOS or ANDROID, set on each scan and sent as the src query value.
        /// </summary>
        private string scannedSource = string.Empty;
        /// <summary>
        /// The scan grid stays hidden until a nodefine.action page asks for scanning, and only
        /// contractorScanApiweb's Navigated event is handled for that view.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            BindingContext = this;

            ScanClaimGrid.IsVisible = false;

            contractorWeb.Navigating += ContractorWeb_Navigating;
            contractorScanApiweb.Navigated += ContractorScanApiweb_Navigated;
            contractorWeb.Navigated += ContractorWeb_Navigated;

            popupModalView.IsVisible = false;

            // Only QR and Codabar are decoded, so the QR-or-not test in
            // CouponScanView_OnScanResult treats every non-QR result as a Codabar barcode.
            ZXing.Mobile.MobileBarcodeScanningOptions options = new ZXing.Mobile.MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<BarcodeFormat>()
                {
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.CODABAR
                }
            };

            CouponScanView.Options = options;
        }

        /// <summary>
        /// Leaves the scanner without scanning and returns to the web view.
        /// </summary>
        private void OnButtonClicked(object sender, EventArgs args)
        {
            ScanClaimGrid.IsVisible = false;
            contractorWeb.IsVisible = true;
        }

        /// <summary>
        /// Raises OnPropertyChanged so XAML bindings update, because the page is its own
        /// BindingContext.
        /// </summary>
        public bool isScanning
        {
            get { return _isScanning; }
            set
            {
                _isScanning = value;
                OnPropertyChanged(nameof(isScanning));
            }
        }

        /// <summary>
        /// Reads the scan API page's body text, shows the outcome in a popup, then clears the
        /// loading mask shown when the scan was submitted.
        /// </summary>
        private async void ContractorScanApiweb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            contractorScanApiweb.IsVisible = false;
            contractorWeb.IsVisible = true;
            var js = "document.body.innerText;";
            //Save the result to a string  
            var result = await contractorScanApiweb.EvaluateJavaScriptAsync(js);
            // Backslashes are stripped so escaped JSON text parses, e.g. {\"codeResult\":...}
            // becomes {"codeResult":...}.
            String s = result.Replace(@"\", "");
            Root response = ReadScanResponse(s);
            // A missing response or a false result shows errorMessage, or the raw page text when
            // no message is available.
            if (response?.codeResult == null || !response.codeResult.result)
            {
                await PopupNavigation.PushAsync(new ResultPopup(response?.codeResult?.errorMessage ?? s), true);
            }
            else
            {
                // Success text is "successMessage-pointsAwarded", a line break, then
                // "paxBalanceMessage-paxBalance".
                await PopupNavigation.PushAsync(new ResultPopup(response.codeResult.successMessage
                + "-" + response.codeResult.pointsAwarded
                + "\r\n" + response.codeResult.paxBalanceMessage + "-"
                + response.codeResult.paxBalance), true);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.HideLoading();
                ScanClaimGrid.IsVisible = false;
            });
        }

        /// <summary>
        /// Returns null on malformed JSON so callers fall back to showing the raw text, and other
        /// exception types propagate.
        /// </summary>
        private static Root ReadScanResponse(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<Root>(text);
            }
            catch (JsonException)
            {
                // not the scan result: its text is shown as the error
                return null;
            }
        }

        private async void ContractorWeb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            
            // Null means no flag is stored, for example after logout wiped storage, and then the
            // login, landing and scan handling below is skipped.
            string isLoggedIn = await SecureStorage.GetAsync("isLoggedIn");
            // A blank page is replaced by the home page, and nothing else runs for it.
            if (e.Url == "about:blank")
            {
                contractorWeb.Source = AppConstants.HomeUrl;
                return;
            }
            if (isLoggedIn != null)
            {
                // Replays credentials saved on the previous login. JSON serialization turns each
                // value into a quoted, escaped JavaScript string literal.
                if (e.Url == AppConstants.LoginURL && isLoggedIn == "true")
                {
                    var username = await SecureStorage.GetAsync("username");
                    var password = await SecureStorage.GetAsync("password");
                    string setPassword = "document.getElementById('password').value=" + JsonConvert.SerializeObject(password ?? string.Empty);
                    string setUsername = "document.getElementById('email').value=" + JsonConvert.SerializeObject(username ?? string.Empty);

                    await contractorWeb.EvaluateJavaScriptAsync(setUsername);
                    await contractorWeb.EvaluateJavaScriptAsync(setPassword);
                    string clickLogin = "document.getElementsByName('action')[0].click();";
                    await contractorWeb.EvaluateJavaScriptAsync(clickLogin);
                    // After submitting, cookies and storage are cleared and the flag is set to
                    // false, so the replay runs once. The home.action steps in both handlers save
                    // the credentials and set the flag again.
                    DependencyService.Get<IClearCookies>().Clear();
                    SecureStorage.RemoveAll();
                    await SecureStorage.SetAsync("isLoggedIn", "false");
                }
                // The landing page asks for a fingerprint, and success loads the login URL, which
                // the replay branch above then fills in.
                if (e.Url.Equals(AppConstants.appLandingURL))
                { 
                    var text = "Authenticate into the system";
                    var request = new AuthenticationRequestConfiguration("Login",
                                                                             text);
                    var result = await CrossFingerprint.Current.AuthenticateAsync(request);
                    if (result.Authenticated)
                    {
                        contractorWeb.Source = AppConstants.LoginURL;
                    }
                }
                 else if (e.Url.Contains("scancode.action"))
                {
                    var js = "document.body.innerText;";
                    //Save the result to a string  
                    var result = await contractorWeb.EvaluateJavaScriptAsync(js);
                    String s = result.Replace(@"\", "");
                    Root response = ReadScanResponse(s);
                    if (response?.codeResult == null || !response.codeResult.result)
                    {
                         await PopupNavigation.PushAsync(new ResultPopup(response?.codeResult?.errorMessage ?? s), true);
                        Device.BeginInvokeOnMainThread(() => {
                            UserDialogs.Instance.HideLoading();
                            ScanClaimGrid.IsVisible = false;
                            contractorWeb.Source = AppConstants.HomeUrl;
                            contractorWeb.IsVisible = true;
                        });
                       
                    }
                    else
                    {
                        await PopupNavigation.PushAsync(new ResultPopup(response.codeResult.successMessage
                            + "-" + response.codeResult.pointsAwarded
                            + "\r\n" + response.codeResult.paxBalanceMessage + "-"
                            + response.codeResult.paxBalance), true);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                            contractorWeb.Source = AppConstants.HomeUrl;
                        });
                    }
                   
                }
                else
                {
                    // Other pages have their cookie banner removed through the page's jQuery
                    // before they are shown.
                    await contractorWeb.EvaluateJavaScriptAsync("$('.cookie-banner').remove();");
                    contractorWeb.IsVisible = true;
                }
            }

            
            // Runs whatever the stored flag was, so reaching any home.action page marks the user
            // as logged in.
            if (e.Url.Contains("home.action"))
            {
                await SecureStorage.SetAsync("isLoggedIn", "true");

            }

            // The site requests the native scanner by navigating to nodefine.action with
            // ?scan=true.
            if (e.Url.Contains("nodefine.action") && e.Url.Contains("?scan=true"))
            {
                Device.BeginInvokeOnMainThread(() => {
                    CouponScanView.IsVisible=true;
                    ScanClaimGrid.IsVisible = true;
                    contractorWeb.IsVisible = false;
                });
                
            }
            else if (e.Url.Equals(AppConstants.HomeUrl))
            {
                //// Set Pax ID for remote notification
                string trackString = "document.getElementsByName('trackId')[0].value";
                // Reads the hidden trackId field, and a missing element comes back as null or the
                // text "undefined", which the test below rejects.
                AppConstants.userPaxID = await contractorWeb.EvaluateJavaScriptAsync(trackString);
                if (AppConstants.userPaxID != null && AppConstants.userPaxID != "" && AppConstants.userPaxID != "undefined" &&
                    !string.IsNullOrEmpty(AppConstants.DeviceToken) && AppConstants.DeviceToken.Length > 5)
                {

                    // Format arguments are device token, platform, "A" and pax ID. Registration is
                    // sent by loading the URL in the contractorRegisterDevice web view.
                    string deviceRegister = string.Format(AppConstants.RegisterDeviceTokenAction, AppConstants.DeviceToken, Device.RuntimePlatform, "A", AppConstants.userPaxID);

                    Console.WriteLine("device register api url :" + deviceRegister);
                    contractorRegisterDevice.Source = deviceRegister;
                
                }
                
            }
           
        }

        private async void ContractorWeb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
            // Blank navigations are cancelled and redirected home.
            if (e.Url.ToLower().Contains("about:blank"))
            {
                e.Cancel = true;
                contractorWeb.Source = AppConstants.HomeUrl;
            }
            // Wiping storage here removes the flag, so the Navigated handling that needs it stops
            // until home.action sets it again.
            if(e.Url.ToLower().Contains("logout.action"))
            {
                SecureStorage.RemoveAll();
            }
            // The email and password fields are read from the page being left, normally the login
            // form, before home.action replaces it, and are stored only if both are non-null.
            if (e.Url.Contains("home.action"))
            {
                string getUsername = "document.getElementById('email').value";
                var username = await contractorWeb.EvaluateJavaScriptAsync(getUsername);
                string getPassword = "document.getElementById('password').value";
                var password = await contractorWeb.EvaluateJavaScriptAsync(getPassword);
                if (username != null && password != null)
                {
                    await SecureStorage.SetAsync("username", username);
                    await SecureStorage.SetAsync("password", password);
                }
            }

            // Appends ?srcApp=IOS to the end of the URL, after its fragment, and reloads. The
            // srcApp check keeps the rewritten URL from being rewritten again.
            if (e.Url.Contains("entercode.action") && e.Url.Contains("#") && !e.Url.Contains("srcApp"))
            {
                e.Cancel = true;
                contractorWeb.Source = e.Url+"?srcApp=IOS";

            }
        }

        private async void CouponScanView_OnScanResult(Result result)
        {
           
            // Closes the scanner on the main thread before the code is processed.
            Device.BeginInvokeOnMainThread(() =>
            {
                CouponScanView.IsVisible = false;
                ScanClaimGrid.IsVisible = false;
                contractorWeb.IsVisible = true;
            });

            string scannedCodeType = result.BarcodeFormat == BarcodeFormat.QR_CODE ? "QRCODE" : "BARCODE";
            string scannedCode = string.Empty;
            // An empty scan shows an alert and stops. For a URL without rc, Get returns null,
            // which later concatenates as an empty code.
            if (result.Text != string.Empty)
            {
                // A QR code holds a URL with the code in rc; a barcode holds the code itself.
                scannedCode = Uri.TryCreate(result.Text, UriKind.Absolute, out var url) ? HttpUtility.ParseQueryString(url.Query).Get("rc") : result.Text;
            }
            else
            {
                await DisplayAlert("Alert", "Scanned Code is empty!", "Ok");
                return;
            }

            // The type tag is the platform prefix plus QR or BAR, e.g. QRCODE on iOS becomes IOSQR
            // and BARCODE on Android becomes ANDRBAR.
            if (Device.RuntimePlatform == Device.iOS)
            {
                scannedSource = "IOS";
                scannedCodeType = "IOS" + scannedCodeType.Replace("CODE", "");
            }
            else
            {
                scannedSource = "ANDROID";
                scannedCodeType = "ANDR" + scannedCodeType.Replace("CODE", "");
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                contractorWeb.IsVisible = false;
                // The URL is scannerApiurl followed by the code, &src= and &tsource=, so
                // scannerApiurl must end where a query value starts. The loading mask is hidden
                // when ContractorWeb_Navigated handles a scancode.action response.
                contractorWeb.Source =AppConstants.scannerApiurl+ scannedCode+ "&src="+ scannedSource + "&tsource="+scannedCodeType;
                UserDialogs.Instance.ShowLoading("Processing scan, Please wait..",
                      maskType: MaskType.Black);
            });
        }

        /// <summary>
        /// Opens the scanner landing page in the web view and hides the scan grid.
        /// </summary>
        void Button_Clicked(object sender, System.EventArgs e)
        {
             contractorWeb.Source = AppConstants.scannerLandingUrl;
            contractorWeb.IsVisible = true;
            ScanClaimGrid.IsVisible = false;
        }
    }
}
