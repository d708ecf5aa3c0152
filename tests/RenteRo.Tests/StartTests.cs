/*
 * Checks that a new phone first shows a label matching "V/L ddd - 30" and then the location page
 * with both its list and nearby choices.
 */
using Xunit;

namespace RenteRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewPhoneShowsBuildLevelThenLocationChoices()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            phone.Expect(@"Label: V/L \d{3} - 30");
            var screen = phone.Do("wait Найти в списке 20", "== end");
            Assert.Contains("== Page LocationPage", screen);
            Assert.Contains("Tap: Найти по близости", screen);
        }
    }
}
