using Xamarin.Forms;

namespace AlreLio.Controls
{
    /// <summary>
    /// Represents a Modal Page Menu Option.
    /// </summary>
    public class MenuItemObject
    {
        /// <summary>
        /// Gets or sets the text value.
        /// </summary>
        /// <value>The text value of the option.</value>
        public string TextValue { get; set; }

        /// <summary>
        /// Gets or sets the data value.
        /// </summary>
        /// <value>The page the option should launch.</value>
        public string DataValue { get; set; }
    }
}
