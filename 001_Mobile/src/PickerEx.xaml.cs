/*
 * A page that lists items, narrows them with a search box and returns the tapped item. The full
 * list kept by the constructor is never changed; the search handler only swaps in filtered copies.
 * A tap highlights its cell, then passes the selection to the constructor callback if one was
 * given, otherwise raises SearchPickerSelected, and pops the page only when one of these receivers
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerEx : ContentPage
    {
		Action<SearchPickerItem> OnSelected;
		List<SearchPickerItem> Items;

        public PickerEx(string Title, string Description, List<SearchPickerItem> Items, Action<SearchPickerItem> OnSelected = null)
        {
			InitializeComponent();

			this.Title = Title;
			listDesc.Text = Description;
			this.Items = Items;
			itemList.ItemsSource = Items;
			this.OnSelected = OnSelected;

			// Hides the description label when it is null or empty.
			listDesc.IsVisible = !String.IsNullOrEmpty(listDesc.Text);
        }

		protected override void OnAppearing()
		{
			Helper.SetStatusBarColor();
		}

		private void OnSearchTermChanged(object sender, EventArgs evt)
		{
			var search = (SearchBar)sender;
			string searchText = "";

			if (!String.IsNullOrWhiteSpace(search.Text))
				searchText = search.Text.Trim().ToLower();

			// A blank search restores the full list; otherwise, for example, " Ap " becomes "ap"
			// and matches "Apple" case-insensitively.
			itemList.ItemsSource = String.IsNullOrEmpty(searchText) ? Items :
				Items.Where(x => x.Name.ToLower().Contains(searchText)).ToList();
		}

		public SearchPickerItem SelectedItem
		{
			get { return (SearchPickerItem)itemList.SelectedItem; }
		}

		ViewCell lastSelectedItem;

		public event EventHandler SearchPickerSelected;

		async void OnSearchPickerItemTapped(object sender, EventArgs evt)
		{
			var theCell = (ViewCell)sender;

			// Clears the previous highlight so only one cell stays gray.
			if (lastSelectedItem != null)
				lastSelectedItem.View.BackgroundColor = Color.Transparent;

			if (theCell.View != null)
			{
				theCell.View.BackgroundColor = Helper.GRAY20;
				lastSelectedItem = theCell;
			}

			// With no list selection, the tap only changes highlighting.
			if (SelectedItem != null)
			{
				if (OnSelected != null)
				{
					OnSelected(SelectedItem);
					await Navigation.PopAsync();
				}
				else if (SearchPickerSelected != null)
				{
					SearchPickerSelected?.Invoke(sender, evt);
					await Navigation.PopAsync();
				}
			}
		}
	}
}
