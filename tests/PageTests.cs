/*
 * Runs end-to-end tests against the running sample site. Site starts the serve script in its own
 * process group on two free ports, waits until About.aspx answers, and stops the whole group on
 * Dispose. Through IClassFixture, xUnit creates one Site and shares it with every PageTests test,
 * so the server starts once per class. The tests fetch pages with WebClient, read input values
 * with Field, and post one form back.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    // Starts the site as the README does (WebApplication1/serve.sh) on free ports and stops it after.
    public class Site : IDisposable
    {
        readonly Process server;
        public readonly string Url;

        public Site()
        {
            // Walks up from the test output folder until a folder containing WebApplication1 is
            // found. TrimEnd drops a trailing slash so that GetDirectoryName returns the parent,
            // not the same path.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "WebApplication1")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // setsid makes the script lead a new process group whose id matches server.Id, so
            // Dispose can signal the script and every child it starts.
            ProcessStartInfo start = new ProcessStartInfo("setsid", "bash WebApplication1/serve.sh")
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            int port = FreePort();
            start.EnvironmentVariables["PORT"] = port.ToString();
            // The script reads both ports from the environment: PORT serves HTTP and FCGI_PORT
            // gets a second free port.
            start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            server = Process.Start(start);
            // The empty handlers with asynchronous reads keep draining the redirected output and
            // error streams, so the server never stalls on a full pipe.
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            Url = "http://127.0.0.1:" + port + "/";

            // The build and the first request, which compiles the pages, take a while.
            for (int i = 0; ; i++)
            {
                try
                {
                    // Any successful response ends the wait. About.aspx is the probe page.
                    new WebClient().DownloadString(Url + "About.aspx");
                    return;
                }
                catch (WebException) when (i < 180 && !server.HasExited)
                {
                    // Retries once a second while fewer than 180 attempts have failed and the
                    // server is still running, which gives up to about three minutes.
                    Thread.Sleep(1000);
                }
                catch
                {
                    // Any other failure stops the server before rethrowing, because xUnit never
                    // disposes a fixture whose constructor threw.
                    Dispose();
                    throw;
                }
            }
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose an unused loopback port, which is read back from the
            // endpoint and then released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The negative id after "--" sends SIGTERM to the whole process group, and the test
            // then waits up to ten seconds for the script to exit.
            Process.Start("kill", "-TERM -- -" + server.Id).WaitForExit();
            server.WaitForExit(10000);
        }
    }

    public class PageTests : IClassFixture<Site>
    {
        readonly Site site;

        public PageTests(Site site)
        {
            this.site = site;
        }

        static string Field(string html, string name)
        {
            // Finds the input tag with exactly that name, then reads its value attribute,
            // returning "" when the tag has none.
            Match input = Regex.Match(html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
            Assert.True(input.Success, name + " is not on the page");
            return Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void DefaultShowsTheBoundRow()
        {
            string html = new WebClient().DownloadString(site.Url + "Default.aspx");

            // Field names carry the ctl00 and MainContent prefixes the master page adds.
            Assert.Equal("123", Field(html, "ctl00$MainContent$txtID"));
            Assert.Equal("SampleUser", Field(html, "ctl00$MainContent$txtName"));
        }

        [Fact]
        public void CreateObjectPostBackShowsWhatWasPosted()
        {
            WebClient client = new WebClient();
            string html = client.DownloadString(site.Url + "Default.aspx");
            // The postback must echo __VIEWSTATE and __EVENTVALIDATION from the GET, and it
            // includes btnCreateObject's name and value so the page sees that button as the one
            // clicked.
            NameValueCollection form = new NameValueCollection
            {
                { "__VIEWSTATE", Field(html, "__VIEWSTATE") },
                { "__EVENTVALIDATION", Field(html, "__EVENTVALIDATION") },
                { "ctl00$MainContent$txtID", "456" },
                { "ctl00$MainContent$txtName", "" },
                { "ctl00$MainContent$btnCreateObject", Field(html, "ctl00$MainContent$btnCreateObject") }
            };

            string answer = client.Encoding.GetString(client.UploadValues(site.Url + "Default.aspx", form));

            Assert.Equal("456", Field(answer, "ctl00$MainContent$txtID"));
            Assert.Equal("", Field(answer, "ctl00$MainContent$txtName"));
        }

        [Fact]
        public void AboutShowsTheMasterLinks()
        {
            string html = new WebClient().DownloadString(site.Url + "About.aspx");

            Assert.Contains("<h2>About</h2>", html);
            // The links come from the master page; the href pattern accepts any path before the
            // page name.
            Assert.Matches("<a id=\"ctl00_HeadHomeLink\" href=\"[^\"]*Default.aspx\">Home</a>", html);
            Assert.Matches("<a id=\"ctl00_HeadAboutLink\" href=\"[^\"]*About.aspx\">About</a>", html);
        }
    }
}
