/*
 * Gives the pages shared colours and view builders for icons, labels, badges and web content. It
 * also sets margins by device idiom, colours the navigation bar, reads the signed-in account's id,
 * shows exceptions, checks whether the server answers and saves HTML to a local file. The methods
 * share no state. The server, file and account helpers go through App.Db, ConstantName.ServerUrl,
 * Util and the IFileHelper dependency.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Data;
using Data.Utils;
using Xamarin.Forms;

namespace Mobile
{
    /// <summary>
    /// Colours, view builders and the server and error helpers the pages share.
    /// </summary>
    public static class Helper
    {
        public static readonly Color PRIMARY = Color.FromHex("#007BFF");
        public static readonly Color SUCCESS = Color.FromHex("#28A745");
        public static readonly Color WARNING = Color.FromHex("#FFC107");
        public static readonly Color DANGER = Color.FromHex("#DC3545");
        public static readonly Color GRAY10 = Color.FromHex("#F8F9FA");
        public static readonly Color GRAY20 = Color.FromHex("#E5E5E5");
        public static readonly Color GRAY40 = Color.FromHex("#ADB5BD");

        /// <summary>
        /// Chooses the horizontal margin in AdjustLayout: 120 for SinglePage, 60 for Content.
        /// </summary>
        public enum ContentType
        {
            SinglePage,
            Content
        }

        /// <summary>
        /// Widens the margins on tablets and desktops; phones keep the layout as it is.
        /// </summary>
        public static void AdjustLayout(View view, ContentType type)
        {
            if (view != null && (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop))
            {
                // Only left and right change; top and bottom are set to 0. For example, a
                // SinglePage view on a tablet gets 120 on each side.
                view.Margin = new Thickness(type == ContentType.SinglePage ? 120 : 60, 0);
            }
        }

        /// <summary>
        /// Colours the navigation bar, by default as App does.
        /// </summary>
        public static void SetStatusBarColor(Color? bar = null, Color? text = null)
        {
            // Nothing happens when there is no current application or its main page isn't a
            // NavigationPage; a null argument takes its default colour.
            if (Application.Current?.MainPage is NavigationPage nav)
            {
                nav.BarBackgroundColor = bar ?? Color.FromHex("1d3e62");
                nav.BarTextColor = text ?? Color.White;
            }
        }

        /// <summary>
        /// Returns 0 when AuthController reports no login, and the controller is disposed before
        /// the value is returned.
        /// </summary>
        public static long GetLoginUserId()
        {
            using (var auth = new AuthController(App.Db))
            {
                return auth.GetLogin()?.RecordId ?? 0;
            }
        }

        /// <summary>
        /// iOS names the family alone, while other platforms give the font file and then the family
        /// after '#'.
        /// </summary>
        static string IconFont => Device.RuntimePlatform == Device.iOS ? "FontAwesome" : "FontAwesome.ttf#FontAwesome";

        public static Label CreateIcon(string icon, int size, Color textColor, Color backgroundColor)
        {
            // The label is a size-by-size square, and its glyph is drawn at half that size with
            // integer division: 30 gives 15, and 31 also gives 15.
            return new Label
            {
                Text = icon,
                FontFamily = IconFont,
                FontSize = size / 2,
                WidthRequest = size,
                HeightRequest = size,
                TextColor = textColor,
                BackgroundColor = backgroundColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        public static Label CreateLabel(string text)
        {
            return new Label { Text = text, VerticalTextAlignment = TextAlignment.Center };
        }

        public static Label CreateLabel(string text, Color textColor)
        {
            var label = CreateLabel(text);
            label.TextColor = textColor;
            return label;
        }

        /// <summary>
        /// Fixes the badge at font size 11, padding 5 across and 2 down, and corner radius 5.
        /// </summary>
        public static Frame CreateBadge(string text, Color textColor, Color backgroundColor)
        {
            return CreateBadge2(text, textColor, backgroundColor, 11, new Thickness(5, 2), 5);
        }

        public static Frame CreateBadge2(string text, Color textColor, Color backgroundColor, double fontSize, Thickness padding, float cornerRadius)
        {
            return new Frame
            {
                Padding = padding,
                CornerRadius = cornerRadius,
                BackgroundColor = backgroundColor,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label { Text = text, TextColor = textColor, FontSize = fontSize }
            };
        }

        /// <summary>
        /// Shows the exception's messages; Details opens the Error page with the whole exception.
        /// </summary>
        public static async Task DisplayException(Page page, Exception ex, string title = null)
        {
            // DisplayAlert returns true only for the accept button, "Details". The same title,
            // "Error" when none is given, heads both the alert and the Error page.
            if (await page.DisplayAlert(title ?? "Error", Util.GetExceptionMessage(ex), "Details", "Close"))
            {
                await page.Navigation.PushAsync(new Error(title ?? "Error", ex.ToString()));
            }
        }

        /// <summary>
        /// Any exception counts as offline, and the reply text is ignored; only a successful
        /// request matters.
        /// </summary>
        public static async Task<bool> IsServerOnlineAsync()
        {
            try
            {
                await Util.GetStringAsync(ConstantName.ServerUrl + "/api/common/version");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the URL straight through without putting the server address in front of it.
        /// </summary>
        public static Task<string> GetAsync(string url)
        {
            return Util.GetStringAsync(url);
        }

        public static WebView CreateWebContent(string html)
        {
            return new WebView { Source = new HtmlWebViewSource { Html = html } };
        }

        /// <summary>
        /// Writes the HTML to prefix.html in the app's local folder and returns that path; src is
        /// the HTML written, its images held to maxSize pixels wide when maxSize > 0.
        /// </summary>
        public static string SaveHtml(string source, string prefix, out string src, int maxSize)
        {
            // For example, maxSize 300 puts "<style>img{max-width:300px;height:auto}</style>"
            // before the source, and maxSize 0 leaves the source alone; a null source becomes
            // empty text. The doubled braces are escapes in the interpolated string.
            src = (maxSize > 0 ? $"<style>img{{max-width:{maxSize}px;height:auto}}</style>" : "") + (source ?? "");
            // The second argument is null. On Android the registered FileHelper ignores it and
            // resolves the name inside the local application data folder.
            string path = DependencyService.Get<IFileHelper>().GetLocalFilePath(prefix + ".html", null);
            // WriteAllText replaces any file already saved under the same prefix.
            File.WriteAllText(path, src);
            return path;
        }
    }
}
