/*
 * Shows scrolling lists for year, month, day and, when showTime is set, hour and minute, and turns
 * the picks into a DateTime. The constructor fills the lists and builds lookups from display text
 * back to numbers. Date picks are copied into the YearSelected, MonthSelected and DaySelected
 * labels, which OK later reads back. Hour and minute picks go into the hour and minute fields,
 * where hour -1 means no time. OK checks these values, stores the result in Date, raises
 * DateSelected and pops the page. Tap handlers remember the highlighted cell per list so Clear,
 * Today and Now can remove the highlight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerEx : ContentPage
    {
        /// <summary>
        /// Maps each current-culture month name to 1–12 so OK can turn the MonthSelected label back
        /// into a month number.
        /// </summary>
        private readonly Dictionary<string, int> monthName = new Dictionary<string, int>();
        /// <summary>
        /// Maps the 12-hour labels built in the constructor to 0–23; SetTime searches it by value
        /// to select the matching list item.
        /// </summary>
        private readonly Dictionary<string, int> hourName = new Dictionary<string, int>();

        private readonly bool allowNull;
        private readonly bool showTime;

        /// <summary>
        /// -1 marks "no hour chosen", which OK rejects when showTime is on; minute has no empty
        /// marker and falls back to 0.
        /// </summary>
        private int hour = -1;
        private int minute;

        /// <summary>
        /// Result read by DateSelected subscribers; it is null after a Clear and also after an
        /// empty OK when allowNull is set.
        /// </summary>
        public DateTime? Date;

        /// <summary>
        /// Cell last highlighted in each list, kept so the next tap or a Clear, Today or Now can
        /// reset its background.
        /// </summary>
        private ViewCell lastSelectedYear;
        private ViewCell lastSelectedMonth;
        private ViewCell lastSelectedDay;
        private ViewCell lastSelectedHour;
        private ViewCell lastSelectedMinute;

        public DatePickerEx(string Title, DateTime? InitialDate, bool allowNull, bool showTime = false)
        {
            InitializeComponent();

            // Years
            List<string> Years = new List<string>();
            // Offers 11 years, from five before the current year to five after it.
            for (int i = DateTime.Now.Year - 5; i <= DateTime.Now.Year + 5; i++)
            {
                Years.Add(i.ToString());
            }
            Year.ItemsSource = Years;

            // Months
            List<string> Months = new List<string>();
            for (int i = 1; i <= 12; i++)
            {
                // GetMonthName is also used for the initial date, Today and Now, so the text they
                // set matches the keys in monthName.
                string monthname = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i);
                Months.Add(monthname);

                monthName.Add(monthname, i);
            }
            Month.ItemsSource = Months;

            // Days
            List<string> Days = new List<string>();
            // Always 31 days, whatever the month; an impossible date such as 31 February is only
            // caught when OK builds the DateTime.
            for (int i = 1; i <= 31; i++)
            {
                Days.Add(i.ToString());
            }
            Day.ItemsSource = Days;

            // Times
            List<string> Times = new List<string>();
            for (int i = 0; i <= 23; i++)
            {
                string strHour = "";

                // Converts 0–23 to 12-hour text: 0 gives "12 AM", 5 gives "5 AM", 12 gives "12 PM"
                // and 13 gives "1 PM".
                if (i > 12) strHour = String.Format("{0} PM", i - 12);
                else if (i == 12) strHour = "12 PM";
                else if (i > 0) strHour = String.Format("{0} AM", i);
                else if (i == 0) strHour = "12 AM";

                Times.Add(strHour);
                hourName.Add(strHour, i);
            }
            Hour.ItemsSource = Times;
            // A width of 0 hides the hour list without removing it when time is not shown.
            Hour.WidthRequest = showTime ? 80 : 0;

            // Minutes
            List<string> Minutes = new List<string>();
            for (int i = 0; i <= 59; i++)
            {
                Minutes.Add(i.ToString("D2"));
            }
            Minute.ItemsSource = Minutes;
            Minute.WidthRequest = showTime ? 40 : 0;

            CurrentTime.IsVisible = showTime;

            this.Title = Title;

            this.allowNull = allowNull;
            this.showTime = showTime;

            if (InitialDate != null)
            {
                YearSelected.Text = InitialDate.Value.Year.ToString();
                MonthSelected.Text = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(InitialDate.Value.Month);
                DaySelected.Text = InitialDate.Value.Day.ToString();

                // Copied even when showTime is false, so the lists still reflect the initial time.
                hour = InitialDate.Value.Hour; minute = InitialDate.Value.Minute;

                Year.SelectedItem = YearSelected.Text;
                Month.SelectedItem = MonthSelected.Text;
                Day.SelectedItem = DaySelected.Text;
                SetTime();
            }

            // The handlers are attached only after the initial selection, and the labels were
            // already set directly above.
            Year.ItemSelected += (object sender, SelectedItemChangedEventArgs evt) => { YearSelected.Text = Year.SelectedItem == null ? "" : Year.SelectedItem.ToString(); };
            Month.ItemSelected += (object sender, SelectedItemChangedEventArgs evt) => { MonthSelected.Text = Month.SelectedItem == null ? "" : Month.SelectedItem.ToString(); };
            Day.ItemSelected += (object sender, SelectedItemChangedEventArgs evt) => { DaySelected.Text = Day.SelectedItem == null ? "" : Day.SelectedItem.ToString(); };

            Hour.ItemSelected += (object sender, SelectedItemChangedEventArgs evt) => 
            { 
                // An empty or unknown hour label resets hour to -1, which OK treats as a missing
                // time.
                if (Hour.SelectedItem == null || string.IsNullOrEmpty((string)Hour.SelectedItem)) hour = -1;
                else if (!hourName.TryGetValue((string)Hour.SelectedItem, out hour)) hour = -1;
                SetTime();
            };

            Minute.ItemSelected += (object sender, SelectedItemChangedEventArgs evt) =>
            {
                // A cleared or unparsable minute becomes 0, not an empty marker.
                if (Minute.SelectedItem == null || string.IsNullOrEmpty((string)Minute.SelectedItem)) minute = 0;
                else if (!Int32.TryParse((string)Minute.SelectedItem, out minute)) minute = 0;
                SetTime();
            };
        }

        /// <summary>
        /// Formats the time label from hour and minute, for example 15 and 7 give "3:07 PM". It
        /// also selects the matching hour and minute items. When hour is -1, the label is emptied
        /// and the hour list is left as it is.
        /// </summary>
        private void SetTime()
        {
            if (!showTime) TimeSelected.Text = "";
            else if (hour > 12) TimeSelected.Text = String.Format("{0}:{1:D2} PM", hour - 12, minute);
            else if (hour == 12) TimeSelected.Text = String.Format("12:{0:D2} PM", minute);
            else if (hour > 0) TimeSelected.Text = String.Format("{0}:{1:D2} AM", hour, minute);
            else if (hour == 0) TimeSelected.Text = String.Format("12:{0:D2} AM", minute);
            else TimeSelected.Text = "";

            if (hour >= 0)
            {
                IEnumerable<KeyValuePair<string, int>> foundHour = hourName.Where(x => x.Value == hour);
                if (foundHour != null && foundHour.Any()) Hour.SelectedItem = foundHour.FirstOrDefault().Key;
            }

            if (minute >= 0)
            {
                Minute.SelectedItem = String.Format("{0:D2}", minute);
            }
        }

        public event EventHandler DateSelected;

        /// <summary>
        /// Checks run in order: all three date parts empty gives null, or an alert if allowNull is
        /// off. Then a partly filled date, then a missing time when showTime is on. Only then is
        /// the DateTime built.
        /// </summary>
        private async void OnDatePickerOKAsync(object sender, EventArgs evt)
        {
            bool isYearEmpty = string.IsNullOrEmpty(YearSelected.Text);
            bool isMonthEmpty = string.IsNullOrEmpty(MonthSelected.Text);
            bool isDayEmpty = string.IsNullOrEmpty(DaySelected.Text);
            bool isTimeEmpty = hour < 0;

            if (isYearEmpty && isMonthEmpty && isDayEmpty)
            {
                if (allowNull)
                {
                    Date = null;
                    DateSelected?.Invoke(sender, evt);
                    await Navigation.PopAsync(true);
                }
                else
                {
                    await DisplayAlert(Title, "Please select a valid date.", "Close");
                }
            }
            else if (isYearEmpty || isMonthEmpty || isDayEmpty)
            {
                await DisplayAlert(Title, "Please select all components of date.", "Close");
            }
            else if (showTime && isTimeEmpty)
            {
                await DisplayAlert(Title, "Please select a valid time.", "Close");
            }
            else
            {
                // The parse results are not checked. A month text missing from monthName yields 0,
                // so the DateTime constructor throws and the catch below shows the alert.
                Int32.TryParse(YearSelected.Text, out int intYear);
                monthName.TryGetValue(MonthSelected.Text, out int intMonth);
                Int32.TryParse(DaySelected.Text, out int intDay);
                //hour, minute already parsed
                try
                {
                    // When showTime is false, hour and minute are ignored and the time is
                    // midnight.
                    Date = showTime ? new DateTime(intYear, intMonth, intDay, hour, minute, 0) : new DateTime(intYear, intMonth, intDay);
                    DateSelected?.Invoke(sender, evt);
                    await Navigation.PopAsync(true);
                }
                catch (Exception)
                {
                    await DisplayAlert(Title, "Please select a valid date.", "Close");
                }
            }
        }

        /// <summary>
        /// Empties each list and label and unhighlights the remembered cells. Both time calls empty
        /// TimeSelected, and SetTime then rebuilds that label from the hour and minute fields.
        /// </summary>
        private void OnDatePickerClear(object sender, EventArgs evt)
        {
            Date = null;

            OnDateItemSet(Year, YearSelected, lastSelectedYear, "");
            OnDateItemSet(Month, MonthSelected, lastSelectedMonth, "");
            OnDateItemSet(Day, DaySelected, lastSelectedDay, "");

            OnDateItemSet(Hour, TimeSelected, lastSelectedHour, "");
            OnDateItemSet(Minute, TimeSelected, lastSelectedMinute, "");
            SetTime();
        }

        /// <summary>
        /// Sets only the date parts to today; the hour and minute fields and the time lists keep
        /// their values.
        /// </summary>
        private void OnDatePickerToday(object sender, EventArgs evt)
        {
            Date = DateTime.Today;

            OnDateItemSet(Year, YearSelected, lastSelectedYear, Date.Value.Year.ToString());
            OnDateItemSet(Month, MonthSelected, lastSelectedMonth, CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Date.Value.Month));
            OnDateItemSet(Day, DaySelected, lastSelectedDay, Date.Value.Day.ToString());
        }

        /// <summary>
        /// Keeps the day of an existing Date, which may come from Today or an earlier Now rather
        /// than from the labels, and replaces only the time. With no Date, it takes the current
        /// moment.
        /// </summary>
        private void OnDatePickerNow(object sender, EventArgs evt)
        {
            if (Date == null) Date = DateTime.Now;
            else Date = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);

            OnDateItemSet(Year, YearSelected, lastSelectedYear, Date.Value.Year.ToString());
            OnDateItemSet(Month, MonthSelected, lastSelectedMonth, CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Date.Value.Month));
            OnDateItemSet(Day, DaySelected, lastSelectedDay, Date.Value.Day.ToString());

            hour = Date.Value.Hour;
            minute = Date.Value.Minute;
            SetTime();
        }

        /// <summary>
        /// lastSelectedItem is passed by value, so the field keeps pointing at the old cell; only
        /// its background is reset.
        /// </summary>
        private void OnDateItemSet(ListView list, Label label, ViewCell lastSelectedItem, string text)
        {
            if (list != null) list.SelectedItem = text;
            if (label != null) label.Text = text;
            if (lastSelectedItem != null) lastSelectedItem.View.BackgroundColor = Color.Transparent;
        }

        private void OnYearItemTapped(object sender, EventArgs evt)
        {
            OnDateItemTapped((ViewCell)sender, ref lastSelectedYear);
        }

        private void OnMonthItemTapped(object sender, EventArgs evt)
        {
            OnDateItemTapped((ViewCell)sender, ref lastSelectedMonth);
        }

        private void OnDayItemTapped(object sender, EventArgs evt)
        {
            OnDateItemTapped((ViewCell)sender, ref lastSelectedDay);
        }

        private void OnHourItemTapped(object sender, EventArgs evt)
        {
            OnDateItemTapped((ViewCell)sender, ref lastSelectedHour);
        }

        private void OnMinuteItemTapped(object sender, EventArgs evt)
        {
            OnDateItemTapped((ViewCell)sender, ref lastSelectedMinute);
        }

        /// <summary>
        /// The ref parameter lets one method update whichever per-list field the caller passes. The
        /// previous cell loses its highlight and the tapped one gets the Helper.GRAY20 color.
        /// </summary>
        private void OnDateItemTapped(ViewCell curSelectedItem, ref ViewCell lastSelectedItem)
        {
            if (lastSelectedItem != null) lastSelectedItem.View.BackgroundColor = Color.Transparent;
            if (curSelectedItem != null)
            {
                curSelectedItem.View.BackgroundColor = Helper.GRAY20;
                lastSelectedItem = curSelectedItem;
            }
        }
    }
}
