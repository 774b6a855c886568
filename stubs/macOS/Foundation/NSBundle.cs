// Stand-in (macOS frameworks): Foundation.NSBundle. The program's folder is its bundle and its resource folder
// (storyboards, nibs); InfoDictionary is read from the Info.plist shipped there (empty when there is none).
using System;
using System.IO;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        static readonly Lazy<NSBundle> _mainBundle = new Lazy<NSBundle>(() => new NSBundle(AppContext.BaseDirectory));

        readonly Lazy<NSDictionary> _infoDictionary;

        NSBundle(string bundlePath)
        {
            ResourcePath = bundlePath.TrimEnd(Path.DirectorySeparatorChar);
            _infoDictionary = new Lazy<NSDictionary>(() =>
            {
                var path = Path.Combine(bundlePath, "Info.plist");
                return File.Exists(path) ? PropertyList.ReadDictionary(path) : new NSDictionary();
            });
        }

        public static NSBundle MainBundle => _mainBundle.Value;

        public NSDictionary InfoDictionary => _infoDictionary.Value;

        public string ResourcePath { get; }

        public string BundleIdentifier => InfoDictionary["CFBundleIdentifier"]?.ToString();
    }
}
