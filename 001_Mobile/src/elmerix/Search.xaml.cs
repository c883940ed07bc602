/*
 * Lists records from the local database in one of two modes: the signed-in user's favorites,
 * loaded once when the page is built, or records whose name, description, path or text-search
 * field contains the typed term, ignoring case. For each listed record it loads its pictures,
 * tries to download any picture that has no data, saves if a download succeeded, and passes
 * records and pictures to the UI helpers for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Models;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.elmerix {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Search : ContentPage {

		/// <summary>
		/// Set once in the constructor; picks favorites or search mode for loading, the search
		/// bar's visibility and the title.
		/// </summary>
		private readonly bool isFav;

		public Search(bool isFav) {
			this.isFav = isFav;
			InitializeComponent();

			// Favorites ignore the term, so they load at once; search mode waits for the search
			// bar's event.
			if (isFav) {
				LoadData("");
			}
		}

		/// <inheritdoc />
		protected override void OnAppearing() {
			searchFilter.IsVisible = !isFav;
			Title = isFav ? "Favorites" : "Search";
		}

		private void OnSearchTermChanged(object sender, EventArgs evt) {
			// A null entry becomes empty, so a blank or all-space entry reaches the alert in
			// LoadData.
			string term = (((SearchBar)sender).Text ?? "").Trim().ToLower();

			LoadData(term);
		}

		/// <inheritdoc/>
		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);

			Helper.AdjustLayout(content, Helper.ContentType.Content);
		}

		private void LoadData(string term) {
			// get data matching
			var lst = App.Db.ElmerixDatas.ToList();
			if (isFav) {
				var ids = App.Db.ElmerixFavs.Where(x => x.UserId == Helper.GetLoginUserId()).Select(x => x.RecordId);
				lst = lst.Where(x => ids.Contains(x.RecordId)).ToList();
			} else {
				if (string.IsNullOrEmpty(term)) {
					DisplayAlert("Search WCrew", "Please enter a valid search term.", "Close");
					return;
				}

				lst = lst.Where(x =>
					(!string.IsNullOrEmpty(x.FileName) && x.FileName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) ||
					(!string.IsNullOrEmpty(x.FileDesc) && x.FileDesc.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) ||
					(!string.IsNullOrEmpty(x.FilePath) && x.FilePath.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) ||
					(!string.IsNullOrEmpty(x.FileTextSearch) && x.FileTextSearch.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
				).ToList();
			}

			// get all pictures
			var itemIds = lst.Select(i => i.RecordId).ToList();
			List<ElmerixPictures> picLst = App.Db.ElmerixPictures.Where(x => itemIds.Contains(x.ParentRecordId)).ToList();

			// retrieve missing pictures
			bool downloaded = false;
			// A download counts only if it yields more than 100 bytes; otherwise FileData stays
			// null and the picture is tried again on the next load.
			picLst.Where(x => x.FileData == null).ToList().ForEach(x => {
				// download from server if doesn't exist
				if (Util.DownloadFromUrl(Util.GetFileUrl(ConstantName.ServerUrl,
						new FileData { RecordID = x.RecordId, Source = Constant.SysAppId.Elmerix, Data = false }), out byte[] fileData) && fileData.Length > 100) {
					x.FileData = fileData;
					x.FileDataSmall = fileData;
					downloaded = true;
				}
			});
			// Writes to the database only when at least one picture was filled in.
			if (downloaded) {
				App.Db.SaveChanges();
			}

			// show item list
			var itemLst = UI.GetItemList(lst);
			UI.LoadData(this, itemLst, picLst, data);
		}
	}

	/**
	 * Item full information
	 */
	public class ItemResponse {
		public long recordId { get; set; }
		public Constant.ItemType type { get; set; }
		public string name { get; set; }
		public string desc { get; set; }
		public string url { get; set; }
		public bool active { get; set; }
		public List<long> pictureIds { get; set; }
		public DateTime createdOn { get; set; }
		public DateTime? lastEdit { get; set; }
		public bool fav { get; set; }
		public byte[] data { get; set; }
		public float? sortIdx { get; set; }
	}
}
