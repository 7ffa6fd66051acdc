/*
 * Hosts a local web UI in a desktop window: it reads a start address from the first command-line
 * argument or falls back to a loopback default, then opens a fixed-size-minimum form filled by a
 * WebView2 control. The browser engine is created asynchronously when the form loads, using a data
 * folder next to the executable. The handlers added there keep in-window navigation on loopback
 * hosts and send pop-up links to the system browser. A startup failure shows an error and closes
 * the form, which ends the message loop and the process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace DshDesktop
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string url = "http://127.0.0.1:3080/";
            if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]))
            {
                url = args[0];
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
            // Browser profile data lives beside the executable rather than in the user profile.
            string userData = Path.Combine(exeDir, "webview2-data");

            Icon appIcon = null;
            // If the icon cannot be extracted, the form keeps its default icon.
            try { appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var form = new Form
            {
                Text = "DeepSeek Harness",
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(1280, 800),
                MinimumSize = new Size(960, 600),
                ShowInTaskbar = true
            };
            if (appIcon != null) form.Icon = appIcon;

            var web = new WebView2 { Dock = DockStyle.Fill };
            form.Controls.Add(web);

            form.Load += async delegate
            {
                try
                {
                    CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userData, null);
                    // CoreWebView2 is null until this await completes, so every handler below must
                    // be attached after it.
                    await web.EnsureCoreWebView2Async(env);

                    web.CoreWebView2.Settings.AreDevToolsEnabled = false;
                    web.CoreWebView2.Settings.IsStatusBarEnabled = false;

                    web.CoreWebView2.NewWindowRequested += delegate(object s, CoreWebView2NewWindowRequestedEventArgs e)
                    {
                        // Marking every request handled suppresses all pop-up windows; only
                        // absolute http or https targets reach the default browser, and anything
                        // else is dropped.
                        e.Handled = true;
                        Uri target;
                        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out target)
                            || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                        {
                            return;
                        }
                        try
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target.AbsoluteUri) { UseShellExecute = true });
                        }
                        catch { }
                    };

                    web.CoreWebView2.NavigationStarting += delegate(object s, CoreWebView2NavigationStartingEventArgs e)
                    {
                        Uri uri;
                        if (Uri.TryCreate(e.Uri, UriKind.Absolute, out uri)
                            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        {
                            if (uri.Host != "127.0.0.1" && uri.Host != "localhost")
                            {
                                e.Cancel = true;
                            }
                        }
                    };

                    web.CoreWebView2.DocumentTitleChanged += delegate(object s, object e)
                    {
                        try
                        {
                            string title = web.CoreWebView2.DocumentTitle;
                            // An empty title leaves the previous window caption in place.
                            if (!string.IsNullOrEmpty(title))
                            {
                                form.Text = title;
                            }
                        }
                        catch { }
                    };

                    // Set last so the first navigation already passes through the handlers above.
                    web.Source = new Uri(url);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(form, "无法启动界面组件：\n" + ex.Message, "DeepSeek Harness",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    form.Close();
                }
            };

            form.FormClosed += delegate
            {
                // Releases the browser control once the window has closed.
                try { if (web != null) { web.Dispose(); } } catch { }
            };

            Application.Run(form);
        }
    }
}
