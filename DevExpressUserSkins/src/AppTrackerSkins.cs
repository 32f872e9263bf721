/*
 * Exposes one skin's display name and a lowercase variant through a read-only property.
 */
namespace DevExpress.UserSkins
{
    public class AppTrackerSkins
    {
        public AppTrackerSkins()
        {
        }

        public string[] SkinInfo1
        {
            get {
                // Each get returns a new two-element array, so changes by one caller never reach
                // another.
                return new string[2] { "AppTracker Pink", "apptracker pink." };
            }
        }
    }
}
