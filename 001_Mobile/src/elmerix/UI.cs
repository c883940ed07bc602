/*
 * Turns library rows into item responses, renders them as tappable cards, opens a tapped item by
 * its type and downloads library changes. GetItemList reads the signed-in account's favourites and
 * the items' picture ids from App.Db. LoadData takes its output, together with picture rows that
 * carry their bytes, and wires each card to OpenAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Data;
using Data.Models;
using Xamarin.Forms;

namespace Mobile.elmerix
{
    /// <summary>
    /// The library's item cards, shared by the item and search pages.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Runs one query for favourites and one for picture ids, both limited to the given items,
        /// then joins them in memory. With no sign-in the user id is 0, so only favourites stored
        /// under UserId 0 match.
        /// </summary>
        public static List<ItemResponse> GetItemList(List<ElmerixDatas> items)
        {
            var userId = Helper.GetLoginUserId();
            var ids = items.Select(x => x.RecordId).ToList();
            var favs = App.Db.ElmerixFavs.Where(x => x.UserId == userId && ids.Contains(x.RecordId)).Select(x => x.RecordId).ToList();
            var pictures = App.Db.ElmerixPictures.Where(x => ids.Contains(x.ParentRecordId)).Select(x => new { x.RecordId, x.ParentRecordId }).ToList();

            // An item with pictures 21 and 22 gets pictureIds [21, 22], and active is always true.
            // An ItemType number outside the enum still casts, so Icon shows the info glyph for it
            // and OpenAsync opens it as an Item page.
            return items.Select(x => new ItemResponse
            {
                recordId = x.RecordId,
                type = (Constant.ItemType)x.ItemType,
                name = x.FileName,
                desc = x.FileDesc,
                url = x.FilePath,
                active = true,
                pictureIds = pictures.Where(p => p.ParentRecordId == x.RecordId).Select(p => p.RecordId).ToList(),
                createdOn = x.CreatedOn,
                lastEdit = x.LastEdit,
                fav = favs.Contains(x.RecordId),
                data = x.FileData,
                sortIdx = x.SortIdx
            }).ToList();
        }

        /// <summary>
        /// Shows one card per item in the container: its type icon, name, description, first
        /// picture and a star for a favourite. A tap opens it.
        /// </summary>
        public static void LoadData(Page page, List<ItemResponse> items, List<ElmerixPictures> pictures, StackLayout container)
        {
            // Clearing first lets the method be called again to replace the cards rather than add
            // to them.
            container.Children.Clear();
            foreach (var item in items)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
                row.Children.Add(Helper.CreateIcon(Icon(item.type), 30, Color.Black, Color.Transparent));
                row.Children.Add(Helper.CreateLabel(item.name, Color.Black));
                if (item.fav)
                    row.Children.Add(Helper.CreateIcon(FontAwesome.FAStar, 30, Helper.WARNING, Color.Transparent));

                var body = new StackLayout { Spacing = 5 };
                body.Children.Add(row);
                if (!string.IsNullOrEmpty(item.desc))
                    body.Children.Add(Helper.CreateLabel(item.desc));

                // Picture rows whose FileData is null are passed over, so the card shows the first
                // picture that has bytes, or none.
                var picture = pictures.FirstOrDefault(x => x.ParentRecordId == item.recordId && x.FileData != null);
                if (picture != null)
                    body.Children.Add(new Image { Source = ImageSource.FromStream(() => new MemoryStream(picture.FileData)), HeightRequest = 150, Aspect = Aspect.AspectFill });

                var card = new Frame { Content = body, CornerRadius = 5, Padding = 10, HasShadow = false, BackgroundColor = Color.White };
                // Each foreach iteration has its own item variable, so every card's command opens
                // its own item.
                card.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await OpenAsync(page, item)) });
                container.Children.Add(card);
            }
        }

        static string Icon(Constant.ItemType type)
        {
            switch (type)
            {
                case Constant.ItemType.Folder: return FontAwesome.FAFolderOpenO;
                case Constant.ItemType.Document: return FontAwesome.FAFile;
                case Constant.ItemType.Link: return FontAwesome.FALink;
                case Constant.ItemType.Web: return FontAwesome.FACode;
                default: return FontAwesome.FAInfoCircle;
            }
        }

        static async Task OpenAsync(Page page, ItemResponse item)
        {
            // A document's bytes are read as UTF-8 and shown on a WebSource page keyed "elmerix_"
            // plus the id. A link opens its URL through the device, and folders, web content and
            // any other type open the Item page.
            switch (item.type)
            {
                case Constant.ItemType.Document:
                    string text = item.data != null ? Encoding.UTF8.GetString(item.data) : "";
                    await page.Navigation.PushAsync(new WebSource("elmerix_" + item.recordId, item.name, text), true);
                    break;
                case Constant.ItemType.Link:
                    Device.OpenUri(new Uri(item.url));
                    break;
                default:
                    await page.Navigation.PushAsync(new Item(item.recordId), true);
                    break;
            }
        }

        /// <summary>
        /// Downloads the library's changes; when the server can't be reached, logs it and goes on
        /// with what is kept.
        /// </summary>
        public static async Task SyncDataAsync()
        {
            // Every exception, from the sync and from its disposal, is caught. It is logged only
            // when App.Log is set and is not thrown on.
            try
            {
                using (var sync = new ElmerixSync(App.Db, ConstantName.ServerUrl))
                {
                    await sync.DownloadDataAsync();
                }
            }
            catch (Exception ex)
            {
                App.Log?.Error("welsatra.mobile", "RaldaVik sync failed: " + Util.GetExceptionMessage(ex));
            }
        }
    }
}
