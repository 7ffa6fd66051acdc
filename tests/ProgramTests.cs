/*
 * A static field starts one local HTTP listener and the program's entry point for the whole class,
 * so every test shares one window; clicks are run on that window's UI thread through Invoke.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace DshDesktop.Tests
{
    // Runs Program.Main once on stubs/harness, served here, and drives the window it shows.
    public class ProgramTests
    {
        /// <summary>
        /// The port is random in 20000 to 39999, since Next's upper bound is exclusive.
        /// </summary>
        private static readonly Uri Index = new Uri("http://127.0.0.1:" + new Random().Next(20000, 40000) + "/index.html");
        /// <summary>
        /// Static initializers run in textual order, so Index is set before Start reads it.
        /// </summary>
        private static readonly WebView2 View = Start(Index);

        private static WebView2 Start(Uri url)
        {
            var server = new HttpListener();
            server.Prefixes.Add(new Uri(url, "/").AbsoluteUri);
            server.Start();
            new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    // The request path is appended to stubs/harness relative to the working
                    // directory, so /index.html reads ../../../../stubs/harness/index.html.
                    context.Response.Close(File.ReadAllBytes("../../../../stubs/harness" + context.Request.Url.AbsolutePath), false);
                }
            }) { IsBackground = true }.Start();
            new Thread(delegate() { typeof(WebView2).Assembly.EntryPoint.Invoke(null, new object[] { new[] { url.AbsoluteUri } }); }) { IsBackground = true }.Start();
            // Waits up to ten seconds for the first open form to carry the index page's title; the
            // next line runs even on timeout.
            SpinWait.SpinUntil(() => Application.OpenForms.Count > 0 && Application.OpenForms[0].Text == "Harness index", 10000);
            return (WebView2)Application.OpenForms[0].Controls[0];
        }

        [Fact]
        public void LoadsTheArgumentAndFollowsItsTitle()
        {
            Assert.Equal(Index, View.Source);
            Assert.Equal("Harness index", View.Parent.Text);
        }

        [Theory]
        [InlineData("Outside")]
        [InlineData("Outside, new window")]
        public void ALinkAwayLeavesTheIndexLoaded(string text)
        {
            View.Invoke((MethodInvoker)delegate
            {
                // OnLinkClicked is called by reflection so the link's handler runs as a real click
                // would.
                LinkLabel link = View.Controls[0].Controls.OfType<LinkLabel>().First(l => l.Text == text);
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            });
            Assert.Equal(Index, View.Source);
        }
    }
}
