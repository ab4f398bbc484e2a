/*
 * Checks that InstallId.Create gives three dash-joined groups of four z-base-32 characters, and
 * that the two numbers Decode returns, interleaved low byte first into seven bytes (four from the
 * first, three from the second), encode back to those twelve characters.
 */
using AlreLio.Utils;
using Xunit;

namespace AlreLio.Tests
{
    public class InstallIdTests
    {
        [Fact]
        public void CreatedIdIsDashedZBase32AndDecodesBackToItsParts()
        {
            string id = InstallId.Create();

            Assert.Matches("^[ybndrfg8ejkmcpqxot1uwisza345h769]{4}-[ybndrfg8ejkmcpqxot1uwisza345h769]{4}-[ybndrfg8ejkmcpqxot1uwisza345h769]{4}$", id);
            long[] parts = InstallId.Decode(id);
            Assert.InRange(parts[0], 0, 4294967294);
            Assert.InRange(parts[1], 0, 16777215);
            string again = ZBase32.Encode(new byte[] { (byte)parts[0], (byte)parts[1], (byte)(parts[0] >> 8), (byte)(parts[1] >> 8), (byte)(parts[0] >> 16), (byte)(parts[1] >> 16), (byte)(parts[0] >> 24) });
            Assert.Equal(id.Replace("-", ""), again);
        }
    }
}
