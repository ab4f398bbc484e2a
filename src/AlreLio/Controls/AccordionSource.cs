/*
 * Plain data holder pairing a header's text and colors with the view shown under it.
 */
using Xamarin.Forms;

namespace AlreLio.Controls
{
    public class AccordionSource
    {
        public string HeaderText { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color HeaderBackGroundColor { get; set; }
        public View ContentItems { get; set; }
    }
}
