// Stand-in for the phone: the Xamarin.Forms platform head and the device that load the app. One main loop,
// the registrations a platform head makes, a stand-in browser behind each web view, the camera, the fingerprint
// sensor, and a screen printed after each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ContractorRewards;
using ContractorRewards.Constants;
using ContractorRewards.Interface;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Stubs
{
    public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IClearCookies
    {
        private readonly Queue<Action> mainLoop = new Queue<Action>();
        private readonly StringBuilder output = new StringBuilder();
        private readonly Dictionary<WebView, Browser> browsers = new Dictionary<WebView, Browser>();
        private AlertArguments alert;

        public Phone()
        {
            Portal = new Portal(Print);
            // What the app writes to its console goes to the phone's log, in order.
            Console.SetOut(new StringWriter(output));
            SetSynchronizationContext(this);
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IClearCookies>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alert = page == App.MainPage ? args : alert);
            SecureStorage.RemoveAll();
            // The phone's push registration hands the app its token.
            AppConstants.DeviceToken = Guid.NewGuid().ToString("N");
            Open();
        }

        public App App { get; private set; }
        public Portal Portal { get; }

        /// <summary>
        /// The browser's cookies, one store for all web views.
        /// </summary>
        public Dictionary<string, string> Cookies { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Opens the app anew: what the last one showed is gone, and so are the browser's session cookies.
        /// </summary>
        private void Open()
        {
            PopupNavigation.PopupStack.Clear();
            UserDialogs.Instance.HideLoading();
            Cookies.Clear();
            browsers.Clear();
            App = new App();
            App.MainPage.IsPlatformEnabled = true;
            foreach (var web in Tree(App.MainPage, false).OfType<WebView>())
                browsers[web] = new Browser(this, web);
            RunMainLoop();
        }

        /// <summary>
        /// Runs one command typed at the phone and answers what it printed and then the screen.
        /// </summary>
        public string Do(string command)
        {
            SetSynchronizationContext(this);
            var words = command.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : string.Empty;
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            var shownWeb = Tree(App.MainPage, true).OfType<WebView>().Select(web => browsers[web]).FirstOrDefault();
            switch (words[0])
            {
                case "":
                    break;
                case "tap":
                    var button = Tree(popup ?? (Element)App.MainPage, true).OfType<Button>().FirstOrDefault(b => b.Text == rest);
                    if (button != null)
                        button.SendClicked();
                    else if (shownWeb == null || !shownWeb.Tap(rest))
                        Print("nothing to tap: " + rest);
                    break;
                case "type":
                    var field = rest.Split(' ', 2);
                    if (shownWeb == null || !shownWeb.Type(field[0], field.Length > 1 ? field[1] : string.Empty))
                        Print("no field " + field[0]);
                    break;
                case "scan":
                    var code = rest.Split(' ');
                    Enum.TryParse(code.Length > 1 && code[1] != "qr" ? code[1] : "QR_CODE", true, out ZXing.BarcodeFormat format);
                    Tree(App.MainPage, false).OfType<ZXingScannerView>().First().See(code[0], format);
                    break;
                case "touch":
                case "cancel":
                    if (CrossFingerprint.Current.Prompt != null)
                        CrossFingerprint.Current.Answer(words[0] == "touch");
                    break;
                case "ok":
                    alert?.SetResult(false);
                    alert = null;
                    break;
                case "restart":
                    Open();
                    break;
                default:
                    Print("unknown command: " + command);
                    break;
            }
            RunMainLoop();
            ShowScreen();
            var printed = output.ToString();
            output.Clear();
            return printed;
        }

        public void Print(string line) => output.AppendLine(line);

        public void RunMainLoop()
        {
            while (mainLoop.Count > 0)
                mainLoop.Dequeue()();
        }

        private void ShowScreen()
        {
            Print("----- screen -----");
            foreach (var page in new Element[] { App.MainPage }.Concat(PopupNavigation.PopupStack.Skip(PopupNavigation.PopupStack.Count - 1)))
            {
                foreach (var element in Tree(page, true))
                {
                    if (element is WebView web)
                        browsers[web].Show();
                    else if (element is ZXingScannerView)
                        Print("[camera: scanning]");
                    else if (element is Label label)
                        Print(label.Text?.Replace("\r", string.Empty));
                    else if (element is Button button)
                        Print("[button " + button.Text + "]");
                }
            }
            if (UserDialogs.Instance.LoadingText != null)
                Print("loading: " + UserDialogs.Instance.LoadingText);
            if (alert != null)
                Print("alert " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "] (ok)");
            if (CrossFingerprint.Current.Prompt != null)
                Print("fingerprint " + CrossFingerprint.Current.Prompt.Title + ": " + CrossFingerprint.Current.Prompt.Reason + " (touch / cancel)");
        }

        /// <summary>
        /// The element and all below it; with shown, only those that are visible.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element, bool shown)
        {
            if (shown && element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<Element>();
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(child => Tree(child, shown)));
        }

        /// <summary>
        /// The callback waits in the queue until RunMainLoop drains it, unlike the base
        /// SynchronizationContext, which hands it to the thread pool; so continuations of awaits
        /// run only when Do or Open drains the loop.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) => mainLoop.Enqueue(() => callback(state));

        public void BeginInvokeOnMainThread(Action action) => mainLoop.Enqueue(action);

        /// <summary>
        /// Always false here, because everything runs on the one thread that drains the loop; a
        /// device answers true off its UI thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// An empty dictionary, so none of the platform's system styles are provided.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public void Clear() => Cookies.Clear();

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Throws here, so Xamarin.Forms animations cannot run; a platform head supplies a working
        /// ticker.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        /// <summary>
        /// Every named size gives 14, where a device gives Micro, Small, Medium, Large and the rest
        /// different sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        /// <summary>
        /// Device.StartTimer throws here instead of calling back after the interval.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        /// <summary>
        /// Returns an empty size request, so no view is measured; a platform head measures the
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
