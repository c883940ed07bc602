/*
 * Holds one entry for a searchable picker, keyed by either a numeric or a string id, with a
 * display name, a color and optional detail text.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mobile
{
    public class SearchPickerItem
    {
        public long Id { get; set; }
        public string sId { get; set; }
        public string Name { get; set; }   
        public string Detail { get; set; }
        public Color Color { get; set; }
        public bool HasDetail { 
            // False for null or empty Detail, which is the constructors' default.
            get { return !String.IsNullOrEmpty(Detail); }
        }

        public SearchPickerItem(long Id, string Name, Color Color, string Detail = null)
        {
            this.Id = Id;
            this.sId = "";
            this.Name = Name;
            this.Color = Color;
            this.Detail = Detail;
        }

        public SearchPickerItem(string Id, string Name, Color Color, string Detail = null)
        {
            // String-keyed entries store -1 as Id, while numeric-keyed entries store an empty sId.
            this.Id = -1;
            this.sId = Id;
            this.Name = Name;
            this.Color = Color;
            this.Detail = Detail;
        }
    }
}
