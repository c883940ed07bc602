/*
 * Plain data holder passed when a component asks for an action: a HelperActionType, a picture ID,
 * an item number and description, and two StackLayout references named container and
 * parentContainer. All are unchecked auto-properties, so any may be null or default.
 */
using Xamarin.Forms;

namespace Mobile
{
    /* Model class for Helper Action used when component need to certain action */
    public class HelperAction
    {
        public HelperActionType type
        {
            get;
            set;
        }
        public long pictureID
        {
            get;
            set;
        }
        public string itemNo
        {
            get;
            set;
        }
        public string description
        {
            get;
            set;
        }
        public StackLayout container
        {
            get;
            set;
        }
        public StackLayout parentContainer
        {
            get;
            set;
        }

    }
}
