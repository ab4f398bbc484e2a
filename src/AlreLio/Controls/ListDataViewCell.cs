    using Xamarin.Forms;

namespace AlreLio.Controls
{
    /// <summary>
    /// List cell that shows a MenuItemObject. Text is bound to TextValue, and ClassId carries
    /// DataValue, so a tap handler can read the target page.
    /// </summary>
    public class ListDataViewCell : ViewCell
    {
        public ListDataViewCell()
        {
            //Create Labvel
            var dataLabel = new Label();
            //set the binding
            dataLabel.SetBinding(Label.TextProperty, new Binding("TextValue"));
            // ClassId is not displayed. It only carries the data value.
            dataLabel.SetBinding(Label.ClassIdProperty, new Binding("DataValue"));
            // set the parameters for the Data Label
            dataLabel.HorizontalTextAlignment = TextAlignment.Center;
            // The cast throws if "NormalTextColor" is missing from the application resources or is
            // not a Color. The resource must exist before any cell is built.
            dataLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NormalTextColor"];
            dataLabel.FontSize = 16.0;
            //create the layout for the cell
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand };
            // add padding to the layout
            layout.Padding = new Thickness(12f, 8f);
            //add the label to the layout
            layout.Children.Add(dataLabel);
            //finaly set the view of the cell to the layout
            View = layout;
        }
    }
}
