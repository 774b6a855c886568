// Stand-in for Sparkle (the macOS update framework whose SUUpdater the main menu holds): the updater keeps its feed
// URL; a check shows nothing (the stand-in has no update window) and installs nothing.
using Foundation;

namespace Sparkle
{
    [Register("SUUpdater")]
    public class SUUpdater : NSObject
    {
        public NSUrl FeedURL { get; set; }

        public void CheckForUpdatesInBackground()
        {
        }

        public void CheckForUpdates(NSObject sender)
        {
        }
    }
}
