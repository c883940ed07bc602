/*
 * Tests the library pages reached from the dashboard's tiles, using the server's seed data. It
 * checks the Home list and opening each kind of item, and picking up a new server item on refresh.
 * It also opens stored items with the server stopped, and checks favourites and search. Home()
 * signs in and waits for Weather Service, the last item listed, so the list is complete.
 */
using System;
using Data.Models;
using Xunit;

namespace Tests
{
    /// <summary>The library (RaldaVik) from the dashboard's Home, Favorite and Search tiles.</summary>
    public class LibraryTests
    {
        static StandIn.Screen Home()
        {
            var screen = Phone.SignedIn();
            screen.Step("Home", "== Home ==");
            screen.WaitFor("Weather Service");
            return screen;
        }

        [Fact]
        public void HomeListsOpensAndRefreshes()
        {
            var screen = Home();
            var shown = screen.Text;
            // Each row shows an icon code, the name, any favourite mark and description, and the
            // size of its image.
            Assert.Contains("[tap] <f115> Safety Drills and checklists [image 165 bytes]", shown);
            Assert.Contains("[tap] <f15b> Crew Handbook <f005> Life on board [image 180 bytes]", shown);
            // Crew Handbook, then Notice Board, then Weather Service, in that order.
            Assert.True(shown.IndexOf("Crew Handbook") < shown.IndexOf("Notice Board") && shown.IndexOf("Notice Board") < shown.IndexOf("Weather Service"));

            // Safety opens its own page showing its image and its items, with Lifeboat Checklist
            // marked as a favourite.
            shown = screen.Step("Safety", "== Safety ==");
            Assert.Contains("[images] 165 bytes", shown);
            Assert.Contains("Lifeboat Checklist <f005>", shown);
            screen.Back();
            screen.Step("Notice Board", "[web] <html><body><h2>Notice Board</h2>");
            screen.Back();
            screen.Step("Crew Handbook", "<h1>Crew Handbook</h1>");
            Assert.Contains("== Crew Handbook ==", screen.Text);
            screen.Back();
            // Weather Service opens its address outside the app and leaves Home on screen.
            screen.Step("Weather Service", "== Home ==");
            Assert.Equal("https://weather.example.org/marine", screen.OpenedUri?.ToString());

            // The new item is edited a minute ahead, so it is newer than the last sync, and with
            // ParentRecordId -1 it is listed on Home after the refresh.
            TestServer.Start(data => data.ElmerixDatas.Add(new ElmerixDatas { RecordId = 9, ParentRecordId = -1, FileName = "Port Guide", CreatedOn = DateTime.UtcNow, LastEdit = DateTime.UtcNow.AddMinutes(1) }));
            screen.Refresh();
            screen.WaitFor("Port Guide");
            screen.Step("Search", "== Search ==");
        }

        [Fact]
        public void HomeAndKeptDocumentOpenWithTheServerStopped()
        {
            var screen = Home();
            screen.Back();
            // Home has been loaded once before the server stops, so the list and Crew Handbook
            // open from what the app stored.
            TestServer.Stop();
            screen.Step("Home", "== Home ==");
            Assert.Contains("[tap] <f15b> Crew Handbook <f005> Life on board [image 180 bytes]", screen.WaitFor("Weather Service"));
            screen.Step("Crew Handbook", "<h1>Crew Handbook</h1>");
        }

        [Fact]
        public void FavoriteListsTheAccountsFavourites()
        {
            var screen = Home();
            screen.Back();
            screen.Step("Favorite", "== Favorites ==");
            var shown = screen.WaitFor("Lifeboat Checklist");
            Assert.Contains("Crew Handbook", shown);
            // Only the account's favourites are listed, so Notice Board is absent.
            Assert.DoesNotContain("Notice Board", shown);
        }

        [Fact]
        public void SearchMatchesNameDescriptionPathAndText()
        {
            var screen = Home();
            screen.Back();
            screen.Step("Search", "== Search ==");
            // Each term hits one item through a different field: name in capitals, description,
            // path and document text.
            foreach (var (term, item) in new[] { ("NOTICE", "Notice Board"), ("marine", "Weather Service"), ("safety/", "Lifeboat Checklist"), ("bosun", "Crew Handbook") })
            {
                screen.Fill("searchFilter", term);
                screen.Search();
                var shown = screen.WaitFor(item);
                // Exactly one row with an icon is shown for each term.
                Assert.Single(shown.Split("[tap]"), x => x.Contains("<f"));
            }
            // A term of only spaces is refused with an alert instead of searching.
            screen.Fill("searchFilter", " ");
            screen.Search();
            screen.WaitFor("[alert] Search WCrew: Please enter a valid search term.");
        }
    }
}
