/*
 * Starts a local update server and routes all web requests through it as a proxy. This checks that
 * WebStuff.GetWebContent returns the online list with result "OK". It then stops the server and
 * expects an empty string with another result.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using CustomControlLibrary;
using Xunit;

namespace iTunesFolderWatch.Tests
{
    public class WebStuffTests
    {
        [Fact]
        public void ReadsTheOnlineListThroughTheProxyAndReturnsEmptyWhenNothingAnswers()
        {
            string server = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "UpdateServer.exe");
            // The server runs under mono on port 18080, with its output redirected.
            Process update = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" 18080") { UseShellExecute = false, RedirectStandardOutput = true });
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 18080);
            try
            {
                // Blocks until the server writes its first line, so no request is sent before it
                // is listening.
                update.StandardOutput.ReadLine();
                string res;
                string list = WebStuff.GetWebContent("http://updates.example/vbl.txt", out res);
                Assert.Equal("OK", res);
                // The field after the first '|' must sort after the running version.
                Assert.True(Program.Version.CompareTo(list.Split('|')[1]) < 0);

                TestSupport.End(update);
                Assert.Equal("", WebStuff.GetWebContent("http://updates.example/vbl.txt", out res));
                Assert.NotEqual("OK", res);
            }
            finally
            {
                // End only kills a process still running, so calling it again after the earlier
                // stop just waits.
                TestSupport.End(update);
                WebRequest.DefaultWebProxy = defaultProxy;
            }
        }
    }
}
