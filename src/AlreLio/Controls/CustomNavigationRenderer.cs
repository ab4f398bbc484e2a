/*
 * NavigationPage subclass that, when built, sets its own back-button title to a fixed string.
 */
namespace AlreLio.Controls
{
    using Xamarin.Forms;

    public class CustomNavigationRenderer : NavigationPage
    {
        public CustomNavigationRenderer(Page root)
            : base(root)
        {
            NavigationPage.SetBackButtonTitle(this, "Test");
        }
    }
}
