/*
 * Shows an HTML source in a web view titled with the given title. On the first successful
 * appearance, Helper.SaveHtml produces the HTML, trying up to three size limits in turn. Size
 * changes push the page size into the web view and reload it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Mobile.elmerix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebSource : ContentPage
    {
        private readonly string prefix;
        private readonly string source;
        private readonly string title;

        private double lastWidth = 0;
        private double lastHeight = 0;

        /// <summary>
        /// Becomes true only after a load succeeds, so a failed load is tried again the next time
        /// the page appears.
        /// </summary>
        private bool bInit = false;

        public WebSource()
        {
        }

        public WebSource(string prefix, string title, string source)
        {
            this.prefix = prefix;
            this.title = title;
            this.source = source;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Returning before base.OnAppearing means later appearances skip the base call and
            // keep the content already loaded.
            if (bInit)
                return;

            base.OnAppearing();

            Title = title;

            content.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .SetMixedContentMode(MixedContentHandling.AlwaysAllow);

            // The three tries go from the width, to half the height, to -1, and stop at the first
            // one that does not throw.
            bool ok = await InitContentAsync((int)content.WidthRequest, false);
            if (!ok)
                ok = await InitContentAsync((int)(content.HeightRequest / 2.0), false);

            if (!ok)
                ok = await InitContentAsync(-1, false);

            bInit = ok;
        }

        private async Task<bool> InitContentAsync(int maxSize, bool showError)
        {
            bool ok = false;
            try
            {
                string saved, src;
                // When a file path comes back, its folder becomes BaseUrl so relative links in the
                // HTML resolve against it; otherwise the HTML is shown with no base.
                saved = Helper.SaveHtml(source, prefix, out src, maxSize);
                if (!string.IsNullOrWhiteSpace(saved))
                {
                    string folder = Path.GetDirectoryName(saved);

                    content.Source = new HtmlWebViewSource
                    {
                        Html = src,
                        BaseUrl = folder
                    };
                }
                else
                {
                    content.Source = new HtmlWebViewSource
                    {
                        Html = src
                    };
                }

                ok = true;
            }
            catch (Exception ex)
            {
                // Every call here passes false, so a failure just returns false without showing
                // the error.
                if (showError)
                    await Helper.DisplayException(this, ex);
            }

            return ok;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            content.WidthRequest = width;
            content.HeightRequest = height;

            // The web view reloads only when the size actually changes.
            if (lastWidth != width || lastHeight != height)
                content.Reload();

            lastWidth = width;
            lastHeight = height;
        }
    }
}
