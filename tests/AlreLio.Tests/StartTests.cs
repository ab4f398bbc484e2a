/*
 * Starts the app with no server address and checks, from the rendered screen text, that it opens
 * on the Login page with both entries, both buttons and no stop message.
 */
using Xunit;

namespace AlreLio.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheLoginPageWithItsEntriesAndButtons()
        {
            using var app = new AppOnPhone();

            string screen = app.Screen();

            Assert.StartsWith("=== Login ===", screen);
            Assert.Contains("entry User ID: \n", screen);
            Assert.Contains("entry Password: \n", screen);
            Assert.Contains("button Login\n", screen);
            Assert.Contains("button Support\n", screen);
            Assert.DoesNotContain("has stopped", screen);
        }
    }
}
