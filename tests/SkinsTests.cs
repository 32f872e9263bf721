/*
 * Checks that the AppTrackerSkins skin info gives the display name first, then a lowercase prefix
 * ending in a dot.
 */
using DevExpress.UserSkins;
using Xunit;

namespace Tests
{
    public class SkinsTests
    {
        [Fact]
        public void SkinInfoGivesNameThenResourcePrefix()
        {
            Assert.Equal(new[] { "AppTracker Pink", "apptracker pink." }, new AppTrackerSkins().SkinInfo1);
        }
    }
}
