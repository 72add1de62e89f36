// Stand-in for the browser behind one web view (AngleSharp, with AngleSharp.Js and AngleSharp.Css). Every request
// goes to the portal stand-in in this process, whatever host the URL names.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using AngleSharp.Js;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Stubs
{
    public class Browser : INavigationHandler
    {
        private readonly Phone phone;
        private readonly WebView view;
        private readonly IBrowsingContext context;
        private IDocument document;

        public Browser(Phone phone, WebView view)
        {
            this.phone = phone;
            this.view = view;
            context = BrowsingContext.New(Configuration.Default.WithCss().WithJs().With(this));
            view.PropertyChanged += (sender, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) Load(); };
            ((IWebViewController)view).EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(script));
            Load();
        }

        public string Url { get; private set; }

        private void Load()
        {
            if (view.Source is UrlWebViewSource source)
                phone.BeginInvokeOnMainThread(() => Navigate(source.Url, "GET", null));
        }

        /// <summary>
        /// A link or form of the page navigates: it runs after the current handler, as on a device.
        /// </summary>
        public Task<IDocument> NavigateAsync(DocumentRequest request, CancellationToken cancel)
        {
            var body = request.Body == null ? null : new StreamReader(request.Body).ReadToEnd();
            phone.BeginInvokeOnMainThread(() => Navigate(request.Target.Href, request.Method.ToString().ToUpper(), body));
            return Task.FromResult<IDocument>(null);
        }

        public bool SupportsProtocol(string protocol) => true;

        private void Navigate(string url, string method, string form)
        {
            var controller = (IWebViewController)view;
            Portal.Response response;
            while (true)
            {
                // Every navigation reports NewPage here, redirects and form posts included;
                // Xamarin.Forms also has Back, Forward and Refresh events, which this stub never
                // sends.
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                controller.SendNavigating(navigating);
                if (navigating.Cancel)
                    return;
                var loading = UserDialogs.Instance.LoadingText;
                phone.Print(method + " " + url + (loading == null ? string.Empty : "  (loading: " + loading + ")"));
                response = url == "about:blank" ? new Portal.Response { Html = string.Empty } : phone.Portal.Serve(method, new Uri(url), form, phone.Cookies);
                if (response.Location == null)
                    break;
                url = response.Location;
                method = "GET";
                form = null;
            }
            // The page is built only from the returned HTML, with the final URL as its address; no
            // status code or headers reach the document, as they would in a browser.
            document = context.OpenAsync(request => request.Content(response.Html).Address(url)).Result;
            Url = url;
            // Every load that is not cancelled reports Success; on a device a load can also end in
            // Failure or Timeout.
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
        }

        /// <summary>
        /// Answers as Android's evaluateJavascript: the value as JSON, "null" for undefined or an error.
        /// </summary>
        private string Evaluate(string script)
        {
            try
            {
                return document.ExecuteScript("JSON.stringify(eval(" + JsonConvert.SerializeObject(script) + "))")?.ToString() ?? "null";
            }
            catch (Exception)
            {
                return "null";
            }
        }

        public bool Tap(string text)
        {
            var target = document?.QuerySelectorAll("a, button, input[type=submit]").OfType<IHtmlElement>()
                .FirstOrDefault(element => (element.TextContent.Trim() == text || element.GetAttribute("value") == text));
            target?.DoClick();
            return target != null;
        }

        public bool Type(string field, string text)
        {
            var input = (document?.GetElementById(field) ?? document?.GetElementsByName(field).FirstOrDefault()) as IHtmlInputElement;
            // The value is set directly, so no input or change event fires, unlike typing on a
            // device.
            if (input != null)
                input.Value = text;
            return input != null;
        }

        public void Show()
        {
            phone.Print("web " + Url);
            if (document?.Body == null)
                return;
            foreach (var line in document.Body.GetInnerText().Split('\n').Where(line => line.Trim().Length > 0))
                phone.Print(line);
            foreach (var input in document.QuerySelectorAll("input:not([type=hidden]):not([type=submit])").OfType<IHtmlInputElement>())
                phone.Print("[field " + (input.Id ?? input.Name) + ": " + input.Value + "]");
            foreach (var link in document.QuerySelectorAll("a"))
                phone.Print("[link " + link.TextContent.Trim() + "]");
            foreach (var button in document.QuerySelectorAll("button, input[type=submit]"))
                phone.Print("[button " + (button.TextContent.Trim() + button.GetAttribute("value")) + "]");
        }
    }
}
