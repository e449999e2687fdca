/*
 * Stand-in for the Microsoft.Web.WebView2 browser control, compiled only where that Windows package
 * can't be had (see src/quaterix.csproj). A browser engine is a renderer and is not rebuilt here:
 * this control shows the HTML it is given as plain text, with only the members Form1 calls.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly TextBox _view;

        internal CoreWebView2(TextBox view)
        {
            _view = view;
        }

        public void NavigateToString(string htmlContent)
        {
            _view.Text = htmlContent;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : TextBox
    {
        public WebView2()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async()
        {
            CoreWebView2 = CoreWebView2 ?? new CoreWebView2(this);
            return Task.CompletedTask;
        }
    }
}
