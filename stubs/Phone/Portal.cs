// Stand-in for the loyalty portal, in the phone's process: its pages, members and reward codes, written from
// AppConstants and from what MainPage reads. It answers on any host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ContractorRewards.Constants;
using Newtonsoft.Json;

namespace Stubs
{
    public class Portal
    {
        private const string SessionCookie = "JSESSIONID";

        private readonly Member[] members =
        {
            new Member { Email = "ann@example.com", Password = "ann123", Name = "Ann Builder", PaxId = "100231", Points = 500 },
            new Member { Email = "bob@example.com", Password = "bob123", Name = "Bob Mason", PaxId = "100877", Points = 120 },
        };

        /// <summary>
        /// Reward codes and their points: QR codes hold a scancode.action URL with rc, the Codabar code its number.
        /// </summary>
        private static readonly Dictionary<string, int> Codes = new Dictionary<string, int>
        {
            ["QR100"] = 100, ["QR250"] = 250, ["40012345"] = 50,
        };

        private readonly HashSet<string> claimed = new HashSet<string>();
        private readonly Dictionary<string, Member> sessions = new Dictionary<string, Member>();
        private readonly Action<string> print;

        public Portal(Action<string> print)
        {
            this.print = print;
        }

        private class Member
        {
            public string Email, Password, Name, PaxId;
            public int Points;
        }

        public class Response
        {
            public string Html, Location;
        }

        public Response Serve(string method, Uri url, string form, Dictionary<string, string> cookies)
        {
            var query = HttpUtility.ParseQueryString(method == "POST" ? form ?? string.Empty : url.Query);
            var page = url.AbsolutePath;
            if (page.EndsWith("/landing.action"))
                return Page("Welcome to the loyalty portal", Link(AppConstants.LoginURL, "Log in") + Link(AppConstants.HomeUrl, "My account"));
            if (page == "/portal/login.action")
                return Login(null);
            if (page == "/portal/logon.action")
            {
                var found = members.FirstOrDefault(m => m.Email == query["email"] && m.Password == query["password"]);
                if (found == null)
                    return Login("Wrong email or password.");
                var session = Guid.NewGuid().ToString("N");
                sessions[session] = found;
                cookies[SessionCookie] = session;
                return new Response { Location = AppConstants.HomeUrl };
            }
            if (!cookies.TryGetValue(SessionCookie, out var id) || !sessions.TryGetValue(id, out var member))
                return new Response { Location = AppConstants.appLandingURL };
            switch (page)
            {
                case "/portal/home.action":
                    return Page("Welcome, " + member.Name, "<p>Points balance: " + member.Points + "</p><input type=hidden name=trackId value=" + member.PaxId + ">"
                        + Link("nodefine.action?scan=true", "Scan code") + Link("entercode.action#", "Enter code") + Link("logout.action", "Log out"));
                case "/portal/nodefine.action":
                    return Page(string.Empty, string.Empty);
                case "/portal/entercode.action":
                    return Page("Enter code", "<form action=scancode.action><input id=rc name=rc><button>Submit</button></form>" + Link("about:blank", "Back"));
                case "/portal/scancode.action":
                    return new Response { Html = JsonConvert.SerializeObject(new { codeResult = Claim(member, query["rc"]) }) };
                case "/portal/registerDevice.action":
                    var line = "portal: registered device " + query["deviceid"] + " type " + query["devicetype"] + " status " + query["status"] + " for pax " + query["paxid"];
                    print(line);
                    return new Response { Html = line };
                case "/portal/logout.action":
                    sessions.Remove(id);
                    return new Response { Location = url.GetLeftPart(UriPartial.Authority) + "/portal/landing.action" };
            }
            return Page("Not found", string.Empty);
        }

        private object Claim(Member member, string code)
        {
            if (code == null || !Codes.ContainsKey(code))
                return new { result = false, errorMessage = "This code is not valid." };
            if (!claimed.Add(code))
                return new { result = false, errorMessage = "This code has already been claimed." };
            member.Points += Codes[code];
            return new
            {
                result = true,
                successMessage = "Points awarded",
                pointsAwarded = Codes[code],
                paxBalanceMessage = "Your balance",
                paxBalance = member.Points.ToString(),
            };
        }

        private static Response Login(string error) => Page("Log in", (error == null ? string.Empty : "<p>" + error + "</p>")
            + "<form method=post action=logon.action><input id=email name=email><input type=password id=password name=password><button name=action>Log in</button></form>");

        private static string Link(string href, string text) => "<p><a href=\"" + href + "\">" + text + "</a></p>";

        private static Response Page(string title, string body) => new Response { Html = "<html><body><h1>" + title + "</h1>" + body + "</body></html>" };
    }
}
