/*
 * Starts the example site once for the test collection by running its start script through bash,
 * and stops it with the stop script when xUnit disposes the fixture. Tests reach it through one
 * HttpClient that follows no redirects and keeps no cookies, so a request carries only the login
 * cookie Send adds. Get requires a 200 answer and returns the body; PostBack rebuilds a page's
 * hidden fields so a postback can be replayed; Header reads the period title out of a returned
 * page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Starts the example site (example/start) for the tests that drive it over HTTP.</summary>
    public sealed class ExampleSite : IDisposable
    {
        public const string Port = "8089";
        /// <summary>
        /// Walks four folders up from the test output folder to the one that holds the example
        /// start and stop scripts.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Redirects are not followed, so a redirect reaches the caller as-is and makes Get fail on
        /// its 200 check.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri("http://127.0.0.1:" + Port + "/") };

        public ExampleSite()
        {
            // The constructor returns only once the start script exits, and the tests assume the
            // site answers from then on.
            Run("example/start", "--no-build");
        }

        private static void Run(string script, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, script) + " " + arguments) { UseShellExecute = false };
            // The HTTP port must match the client's base address; the FastCGI port is passed
            // alongside it.
            info.EnvironmentVariables["EXAMPLE_PORT"] = Port;
            info.EnvironmentVariables["EXAMPLE_FCGI_PORT"] = "9089";
            using (Process process = Process.Start(info)) process.WaitForExit();
        }

        /// <summary>A login, where given, signs in as a forms sign-in would.</summary>
        public HttpResponseMessage Send(string path, IEnumerable<KeyValuePair<string, string>> form = null, string login = null)
        {
            // A form turns the request into a POST with url-encoded content; otherwise it is a
            // GET.
            HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, path);
            if (form != null) request.Content = new FormUrlEncodedContent(form);
            // The login goes into the cookie header by hand because the client keeps no cookies of
            // its own.
            if (login != null) request.Headers.Add("Cookie", "SharePoint.Login=" + login);
            return client.SendAsync(request).Result;
        }

        public string Get(string path, string login = null)
        {
            HttpResponseMessage response = Send(path, null, login);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page's form back with the given event target and argument.</summary>
        public HttpResponseMessage PostBack(string path, string page, string target, string argument, params KeyValuePair<string, string>[] fields)
        {
            // The pattern takes hidden inputs with name before id or id before name; only one of
            // the two name groups matches, so joining them gives the name. Values are
            // HTML-decoded, and the event fields and any field the caller supplies are dropped so
            // each key is posted exactly once.
            List<KeyValuePair<string, string>> form = Regex.Matches(page, "<input type=\"hidden\" (?:name=\"([^\"]*)\" id=\"[^\"]*\"|id=\"[^\"]*\" name=\"([^\"]*)\") value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => new KeyValuePair<string, string>(m.Groups[1].Value + m.Groups[2].Value, WebUtility.HtmlDecode(m.Groups[3].Value)))
                .Where(f => f.Key != "__EVENTTARGET" && f.Key != "__EVENTARGUMENT" && !fields.Any(x => x.Key == f.Key)).ToList();
            form.Add(new KeyValuePair<string, string>("__EVENTTARGET", target));
            form.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", argument));
            form.AddRange(fields);
            return Send(path, form);
        }

        /// <summary>The title of the period the scheduler shows.</summary>
        public static string Header(string page)
        {
            // Takes the first h2 on the page; a page without one gives an empty string.
            return Regex.Match(page, "<h2>([^<]*)</h2>").Groups[1].Value;
        }

        public void Dispose()
        {
            Run("example/stop", "");
        }
    }

    [CollectionDefinition("Example site")]
    public class ExampleSiteCollection : ICollectionFixture<ExampleSite>
    {
    }
}
