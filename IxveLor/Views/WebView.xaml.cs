/*
 * Modal window that shows one web page in WebView2. ShowFromUrl stores the address and opens the
 * dialog, and the page loads once the content has rendered.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;

namespace IxveLor.Views
{
    public partial class WebView
    {
        private string _url;

        public WebView(string title)
        {
            InitializeComponent();
            Title = "IxveLor " + title;
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            try
            {
                // Browser data goes into a WebView2 folder under the app's temp folder.
                // CreationProperties must be set before the next call creates the core.
                web.CreationProperties = new CoreWebView2CreationProperties {UserDataFolder = Path.Combine(Program.UserTempFolder, "WebView2")};

                await web.EnsureCoreWebView2Async(null, null);

                // The stored URL is applied only after initialization; a null or malformed URL
                // throws and ends up in the error box.
                web.Source = new Uri(this._url);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening page: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ShowFromUrl(string url)
        {
            // The URL has to be stored before ShowDialog, because the rendering that reads it
            // happens while the dialog is open.
            this._url = url;
            this.ShowDialog();
        }
    }
}
