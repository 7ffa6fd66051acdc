// Stand-in for WebView2 and its runtime (Edge, Windows only): shows a page's title and links, no more.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        /// <summary>
        /// Ignores the browser folder and options here; only the user data folder is created.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
        {
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled, IsStatusBarEnabled;
    }

    public class CoreWebView2NavigationStartingEventArgs
    {
        public string Uri;
        public bool Cancel;
    }

    public class CoreWebView2NewWindowRequestedEventArgs
    {
        public string Uri;
        public bool Handled;
    }

    public class CoreWebView2
    {
        public CoreWebView2Settings Settings = new CoreWebView2Settings();
        public string DocumentTitle;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<object> DocumentTitleChanged;
        internal WinForms.WebView2 View;

        public void Navigate(string uri)
        {
            var args = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
            NavigationStarting?.Invoke(this, args);
            if (!args.Cancel) Load(new Uri(uri));
        }

        private async void Load(Uri uri)
        {
            View.source = uri;
            var page = new FlowLayoutPanel { Dock = DockStyle.Fill };
            string html = "";
            try
            {
                html = await new WebClient().DownloadStringTaskAsync(uri);
            }
            catch (Exception ex)
            {
                page.Controls.Add(new Label { Text = ex.Message, AutoSize = true });
            }
            DocumentTitle = Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value;
            DocumentTitleChanged?.Invoke(this, null);
            foreach (Match a in Regex.Matches(html, "<a href=\"(.*?)\"(.*?)>(.*?)</a>"))
            {
                string target = new Uri(uri, a.Groups[1].Value).AbsoluteUri;
                bool blank = a.Groups[2].Value.Contains("_blank");
                var link = new LinkLabel { Text = a.Groups[3].Value, AutoSize = true };
                link.LinkClicked += delegate
                {
                    if (!blank)
                    {
                        Navigate(target);
                        return;
                    }
                    var args = new CoreWebView2NewWindowRequestedEventArgs { Uri = target };
                    NewWindowRequested?.Invoke(this, args);
                    if (!args.Handled) Load(new Uri(target)); // the runtime's own popup, here in place
                };
                page.Controls.Add(link);
            }
            View.Controls.Clear();
            View.Controls.Add(page);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        internal Uri source;
        public Core.CoreWebView2 CoreWebView2;

        /// <summary>
        /// The real control starts initialization itself when Source is set first; this setter
        /// needs EnsureCoreWebView2Async to have run, or CoreWebView2 is null.
        /// </summary>
        public Uri Source { get => source; set => CoreWebView2.Navigate(value.AbsoluteUri); }

        public Task EnsureCoreWebView2Async(Core.CoreWebView2Environment environment)
        {
            // The environment argument is ignored here.
            CoreWebView2 = new Core.CoreWebView2 { View = this };
            return Task.CompletedTask;
        }
    }
}
