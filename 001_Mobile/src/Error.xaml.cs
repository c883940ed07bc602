/*
 * Shows an error page whose two text elements display the given title and content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Error : ContentPage {
		public Error(string title, string content) {
			// Creates the page's elements, which must exist before their text is set.
			InitializeComponent();

			Title.Text = title;
			Content.Text = content;
		}
	}
}
