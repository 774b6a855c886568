// Stand-in (macOS frameworks): Foundation.NSFileManager, the file system of this machine; NSTask, a program run by
// path; NSData, bytes.
using System;
using System.Diagnostics;
using System.IO;

namespace Foundation
{
    public enum NSSearchPathDirectory : ulong
    {
        DownloadsDirectory = 15
    }

    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        User = 1
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public NSUrl GetTemporaryDirectory() => new NSUrl(Path.GetTempPath(), true);

        public NSUrl[] GetUrls(NSSearchPathDirectory directory, NSSearchPathDomain domains)
        {
            // Both arguments are ignored and the Downloads folder in the home directory always
            // comes back, whereas NSFileManager returns the directory asked for.
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new[] { new NSUrl(Path.Combine(home, "Downloads"), true) };
        }

        public bool IsDeletableFile(string path) => File.Exists(path) || Directory.Exists(path);

        public bool Remove(NSUrl url, out NSError error)
        {
            error = null;
            try
            {
                if (Directory.Exists(url.Path))
                {
                    Directory.Delete(url.Path, true);
                }
                else
                {
                    // A missing file in an existing folder gives true, as File.Delete does not
                    // throw for it, whereas NSFileManager reports an error.
                    File.Delete(url.Path);
                }
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                error = new NSError(e.Message);
                return false;
            }
        }
    }

    public class NSTask : NSObject
    {
        public string LaunchPath { get; set; }

        public string[] Arguments { get; set; }

        public void Launch()
        {
            var info = new ProcessStartInfo(LaunchPath) { UseShellExecute = false };
            foreach (var argument in Arguments ?? Array.Empty<string>())
            {
                info.ArgumentList.Add(argument);
            }
            Process.Start(info);
        }
    }

    public class NSData : NSObject
    {
        internal readonly byte[] Bytes;

        internal NSData(byte[] bytes)
        {
            Bytes = bytes;
        }

    }
}
