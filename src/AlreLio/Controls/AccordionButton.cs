/*
 * Full-width, borderless Xamarin.Forms button that also holds an expanded flag, a linked
 * ContentView and a logout marker for other code to read.
 */
using Xamarin.Forms;

namespace AlreLio.Controls
{
    public class AccordionButton : Xamarin.Forms.Button
    {
        bool mExpand;

        public bool Expand
        {
            get { return mExpand; }
            set { mExpand = value; }
        }

        public ContentView AssosiatedContent { get; set; }

        public bool IsLogout = false;

        public AccordionButton()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BorderRadius = 0;
            this.BorderWidth = 0.0;
        }
    }
}
