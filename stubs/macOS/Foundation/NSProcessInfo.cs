// Stand-in (macOS frameworks): Foundation.NSProcessInfo, facts about this process and the system it runs on; the
// stand-in reports itself as macOS 14.0.
using System;

namespace Foundation
{
    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleSystemSleepDisabled = 1UL << 20
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;

        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
            Major = major;
            Minor = minor;
            PatchVersion = patchVersion;
        }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(14, 0, 0);

        public double SystemUptime => Environment.TickCount64 / 1000.0;

        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version)
        {
            var own = OperatingSystemVersion;
            return own.Major != version.Major ? own.Major > version.Major
                : own.Minor != version.Minor ? own.Minor > version.Minor
                : own.PatchVersion >= version.PatchVersion;
        }

        // The activity lasts until the returned token is given back; the stand-in keeps no system awake.
        public NSObject BeginActivity(NSActivityOptions options, string reason) => new NSObject();
    }
}
