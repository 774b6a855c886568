// Stand-in (macOS frameworks): Foundation.NSAppleScript and NSAppleEventDescriptor. There are no Apple events
// off macOS: running a script reports an error.
namespace Foundation
{
    public class NSAppleEventDescriptor : NSObject
    {
        public static NSAppleEventDescriptor CurrentProcessDescriptor { get; } = new NSAppleEventDescriptor();
    }

    public class NSAppleScript : NSObject
    {
        public NSAppleScript(string source)
        {
        }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            var info = new NSDictionary();
            info.Items[new NSString("NSAppleScriptErrorMessage")] = new NSString("Apple events are not available.");
            info.Items[new NSString("NSAppleScriptErrorNumber")] = new NSNumber(-600);
            errorInfo = info;
            return null;
        }
    }
}
