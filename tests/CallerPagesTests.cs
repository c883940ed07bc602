/*
 * Opens DatePickerEx and PickerEx over a freshly installed app through Phone.Open, as the pages
 * that call them do, and drives them only by tapping and typing. Each test subscribes to the
 * page's selection event, or passes a callback, and checks the value handed on once the page
 * closes back to the Continue screen.
 */
using System;
using System.Collections.Generic;
using Mobile;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>DatePickerEx and PickerEx, opened as their callers open them.</summary>
    public class CallerPagesTests
    {
        [Fact]
        public void DatePickerReturnsOnlyAValidDateAndTime()
        {
            var screen = Phone.Installed();
            int year = DateTime.Now.Year + 1;
            var picker = Phone.Open(() => new DatePickerEx("Sail date", null, false, true));
            DateTime? chosen = null;
            picker.DateSelected += (s, e) => chosen = picker.Date;

            // Only the year is chosen, so the first Select reports that components of the date are
            // missing.
            screen.Step("Year " + year, "*" + year + "*");
            screen.Step("Select", "[alert] Sail date: Please select all components of date.");
            screen.Tap("Close");
            // February 31 counts as a complete date, so the next Select complains about the
            // missing time first; the impossible date is refused only once 1:05 PM is set.
            screen.Tap("Month February");
            screen.Tap("Day 31");
            screen.Step("Select", "Please select a valid time.");
            screen.Tap("Close");
            screen.Tap("Hour 1 PM");
            screen.Step("Minute 05", "1:05 PM");
            screen.Step("Select", "Please select a valid date.");
            screen.Tap("Close");
            screen.Tap("Day 28");
            screen.Step("Select", "[button] Continue");
            // Hour 1 PM and minute 05 give 13:05 on February 28 of the chosen year.
            Assert.Equal(new DateTime(year, 2, 28, 13, 5, 0), chosen);

            picker = Phone.Open(() => new DatePickerEx("Sail date", null, true, true));
            picker.DateSelected += (s, e) => chosen = picker.Date;
            // Today fills in the date, which the screen shows as today's day number, but no time
            // yet.
            screen.Step("Today", "*" + DateTime.Today.Day + "*");
            screen.Step("Select", "Please select a valid time.");
            screen.Tap("Close");
            screen.Tap("Now");
            screen.Step("Select", "[button] Continue");
            // Now takes the current time, so the chosen value is at most two minutes older than
            // the test's clock.
            Assert.InRange(DateTime.Now - chosen.Value, TimeSpan.Zero, TimeSpan.FromMinutes(2));

            picker = Phone.Open(() => new DatePickerEx("Sail date", DateTime.Today, true));
            picker.DateSelected += (s, e) => chosen = picker.Date;
            // Clear empties the date, and Select then hands on null instead of the starting date.
            screen.Step("Clear", "Sail date");
            screen.Step("Select", "[button] Continue");
            Assert.Null(chosen);
        }

        [Fact]
        public void PickerFiltersAndHandsOnTheTappedItem()
        {
            var screen = Phone.Installed();
            var ports = new List<SearchPickerItem>
            {
                new SearchPickerItem(1, "Manila", Color.Black, "Philippines"),
                new SearchPickerItem("NLRTM", "Rotterdam", Color.Black)
            };
            SearchPickerItem chosen = null;
            Phone.Open(() => new PickerEx("Port", "Choose a port", ports, x => chosen = x));
            // The leading space and capitals still match Rotterdam and hide Manila, so the filter
            // is expected to trim the text and ignore case.
            screen.Fill("searchFilter", " ROT");
            var shown = screen.WaitFor("[list itemList] Rotterdam");
            Assert.DoesNotContain("Manila", shown);
            screen.Step("Rotterdam", "[button] Continue");
            // An item built with a string id keeps it in sId, and the callback gets the tapped
            // item.
            Assert.Equal("NLRTM", chosen.sId);

            // Without a callback, the caller reads SelectedItem when SearchPickerSelected fires.
            var picker = Phone.Open(() => new PickerEx("Port", null, ports));
            picker.SearchPickerSelected += (s, e) => chosen = picker.SelectedItem;
            // The row shows the name followed by its detail text, and the item built with a number
            // keeps it in Id.
            screen.Step("Manila Philippines", "[button] Continue");
            Assert.Equal(1, chosen.Id);
        }
    }
}
