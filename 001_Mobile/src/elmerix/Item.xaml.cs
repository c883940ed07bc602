/*
 * Shows one record from the local database App.Db, along with its pictures and either its HTML
 * content or its child items. File bytes that are missing locally are downloaded from the server
 * and saved before they are shown. LoadDataAsync() wraps the work in a loading dialog, runs a sync
 * first when the id is negative, and then calls LoadDataAsync(long). That method fills the header,
 * then shows a web view for item type 3 or a list of children built by UI.GetItemList and
 * UI.LoadData. The layout is readjusted on every size allocation.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.elmerix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Item : ContentPage
    {
        /// <summary>
        /// Id of the record being shown; a negative value makes loading run UI.SyncDataAsync first.
        /// </summary>
        private readonly long recordId;
        /// <summary>
        /// Set after the first load so that later appearances, such as returning from Search, do
        /// not reload; pull-to-refresh still reloads.
        /// </summary>
        private bool bInit;

        public Item() { }

        public Item(long id)
        {
            this.recordId = id;
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            if (this.bInit) return;
            base.OnAppearing();

            await LoadDataAsync();
            // The flag is set only after the await, so a second appearance during the first load
            // starts another load.
            this.bInit = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            //Adjust layout to tablets or desktop
            Helper.AdjustLayout(this.content, Helper.ContentType.Content);
        }

        private async Task LoadDataAsync(long id)
        {
            // When no record matches, the header is hidden and the page is titled Home; the code
            // then falls through to the child list.
            var thisItem = App.Db.ElmerixDatas.AsQueryable().FirstOrDefault(x => x.RecordId == id);
            var images = App.Db.ElmerixPictures.AsQueryable().Where(x => x.ParentRecordId == id).ToList();

            //Title text
            if (thisItem == null)
            {
                titleText.IsVisible = false;
                this.Title = "Home";
            }
            else
            {
                // ItemType picks the header icon, and only type 0 also sets the page title to the
                // file name.
                switch (thisItem.ItemType)
                {
                    case 0:
                        this.titleIcon.Text = FontAwesome.FAFolderOpenO;
                        this.Title = thisItem.FileName;
                        break;
                    case 1:
                        this.titleIcon.Text = FontAwesome.FAFile;
                        break;
                    case 2:
                        this.titleIcon.Text = FontAwesome.FALink;
                        break;
                    case 3:
                        this.titleIcon.Text = FontAwesome.FACode;
                        break;
                    default:
                        this.titleIcon.Text = FontAwesome.FAInfoCircle;
                        break;
                }

                this.title.Text = thisItem.FileName;
                if (!string.IsNullOrEmpty(thisItem.FileDesc))
                {
                    this.desc.Text = thisItem.FileDesc;
                    this.desc.IsVisible = true;
                }
                else
                {
                    this.desc.Text = "";
                    this.desc.IsVisible = false;
                }
                // The header block is shown only when a description exists, even though the title
                // text was set above.
                titleText.IsVisible = desc.IsVisible;
            }

            //Title images
            if (images == null || !images.Any())
            {
                titleImages.ItemsSource = null;
                titleImages.IsVisible = false;
            }
            else
            {
                //Download
                bool downloaded = false;
                // Only pictures without bytes are fetched, and a download counts only if more than
                // 100 bytes arrive. A picture that fails stays null and still appears as a null
                // entry in ItemsSource. The same bytes are stored as both the full and the small
                // image.
                images.Where(x => x.FileData == null).ToList().ForEach(x =>
                {
                    byte[] data;
                    if (Data.Util.DownloadFromUrl(Data.Util.GetFileUrl(Data.ConstantName.ServerUrl,
                        new Data.FileData { RecordID = x.RecordId, Source = Data.Constant.SysAppId.Elmerix, Data = false }), out data) && data.Length > 100)
                    {
                        x.FileData = data;
                        x.FileDataSmall = data;
                        downloaded = true;
                    }
                });
                // A single SaveChanges after the loop stores every downloaded picture, and it is
                // skipped when nothing new arrived.
                if (downloaded) App.Db.SaveChanges();

                //Display
                titleImages.ItemsSource = images.Select(x => x.FileData).ToList();
                titleImages.IsVisible = true;
            }


            // A null thisItem makes this false, so a missing record goes to the list branch.
            if (thisItem?.ItemType == 3)
            {

                if (thisItem.FileData == null)
                {
                    // Asks the sync endpoint for this one record, with no since filter.
                    var param = new Data.SyncDownloadRequest
                    {
                        table = "ElmerixDatas.record",
                        since = null,
                        id = thisItem.RecordId
                    };

                    var response = await Data.Util.PostAsync(Data.ConstantName.ServerUrl + "/api/Elmerix/setup/syncdown", Newtonsoft.Json.JsonConvert.SerializeObject(param), "application/json");
                    if (!string.IsNullOrEmpty(response))
                    {
                        var items = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Data.SyncResponse>>(response);
                        if (items != null && items.Any())
                        {
                            foreach (var item in items)
                            {
                                // Each response carries the record as JSON in data. Only entries
                                // that have FileData replace the local bytes and search text, and
                                // each such entry is saved at once.
                                var itemData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data.Models.ElmerixDatas>(item.data);
                                if (itemData != null && itemData.FileData != null)
                                {
                                    thisItem.FileData = itemData.FileData;
                                    thisItem.FileTextSearch = itemData.FileTextSearch;
                                    App.Db.SaveChanges();
                                }
                            }
                        }
                    }
                }

                //Web view content
                data.Children.Clear();
                // Stored bytes are decoded as UTF-8; when none are stored, a fixed failure message
                // is shown instead.
                var html = Helper.CreateWebContent(thisItem.FileData != null ? System.Text.Encoding.UTF8.GetString(thisItem.FileData) : "Failed to download content.");
                html.VerticalOptions = LayoutOptions.FillAndExpand;
                data.Children.Add(html);
            }
            else
            {
                //List content

                //Item
                var docs = (from x in App.Db.ElmerixDatas.AsQueryable()
                            where x.ParentRecordId == id
                            orderby x.SortIdx descending, (x.LastEdit ?? x.CreatedOn) descending
                            select x).ToList();

                //Photos
                var itemIds = docs.Select(i => i.RecordId).ToList();
                // All photos for the listed children are loaded in one query by matching against
                // the collected ids.
                var photos = App.Db.ElmerixPictures.AsQueryable().Where(x => itemIds.Contains(x.ParentRecordId)).ToList();

                //Download document content
                bool downloaded = false;
                // Only type 1 children get their full data (Data = true), and search text is
                // extracted from their FilePath and bytes. Downloads of 100 bytes or fewer are
                // ignored, as with the pictures.
                docs.Where(x => x.ItemType == 1 && x.FileData == null).ToList().ForEach(x =>
                {
                    byte[] data;
                    if (Data.Util.DownloadFromUrl(Data.Util.GetFileUrl(Data.ConstantName.ServerUrl,
                        new Data.FileData { RecordID = x.RecordId, Source = Data.Constant.SysAppId.Elmerix, Data = true }), out data) && data.Length > 100)
                    {
                        x.FileData = data;
                        x.FileTextSearch = Data.Util.GetDocumentText(x.FilePath, data);
                        downloaded = true;
                    }
                });

                //Download photo
                photos.Where(x => x.FileData == null).ToList().ForEach(x =>
                {
                    byte[] data;
                    if (Data.Util.DownloadFromUrl(Data.Util.GetFileUrl(Data.ConstantName.ServerUrl,
                        new Data.FileData { RecordID = x.RecordId, Source = Data.Constant.SysAppId.Elmerix, Data = false }), out data) && data.Length > 100)
                    {
                        x.FileData = data;
                        x.FileDataSmall = data;
                        downloaded = true;
                    }
                });
                // One save covers both download loops above.
                if (downloaded) App.Db.SaveChanges();

                var q = UI.GetItemList(docs);

                // Hands the built list and photos to UI.LoadData, which fills the data container.
                UI.LoadData(this, q, photos, this.data);
            }
        }

        //Top toolber methods
        private async void OnSearchAsync(object sender, EventArgs evt)
        {
            // Opens the Search page with animation.
            await Navigation.PushAsync(new Search(false), true);
        }
        private async void OnRefreshAsync(object sender, EventArgs e)
        {
            // Unlike OnAppearing this ignores bInit, and the refresh spinner is cleared only after
            // the load finishes.
            await LoadDataAsync();
            refreshView.IsRefreshing = false;
        }

        private async Task LoadDataAsync()
        {
            // Disposing the dialog at the end of the using block closes it even if loading throws.
            using (var dlg = UserDialogs.Instance.Loading("Downloading content..."))
            {
                //Sync for new content not setup yet
                if (recordId < 0) await UI.SyncDataAsync();

                // The dialog text changes once any sync is done, before the local load.
                dlg.Title = "Loading content...";
                await LoadDataAsync(recordId);
            }
        }
       
    }
}
