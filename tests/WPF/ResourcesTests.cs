/*
 * Checks that shared dialog texts load from the resources, that the name-in-use message takes the
 * name through a format placeholder, and that an unknown key gives null.
 */
using Xunit;
using Res = BrareRio.WPF.Properties.Resources;

namespace BrareRio.Tests.WPF
{
    public class ResourcesTests
    {
        [Fact]
        public void SharedTextsShipWithThePart()
        {
            Assert.Equal("OK", Res.DLG_BTN_OK);
            Assert.Equal("An object with the name \"X\" already exists. Please change the name and try again.", string.Format(Res.DLG_MSG_NAME_ALREADY_USED, "X"));
            Assert.Null(Res.ResourceManager.GetString("NO_SUCH_TEXT"));
        }
    }
}
