// Stand-in (macOS frameworks): Foundation.NSUrl, a URL or a file URL made from a path.
using System;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        readonly Uri _uri;

        public NSUrl(string urlString)
        {
            _uri = new Uri(urlString, UriKind.RelativeOrAbsolute);
        }

        public NSUrl(string path, bool isDir)
        {
            _uri = new Uri(System.IO.Path.GetFullPath(path));
        }

        public string Path => _uri.IsAbsoluteUri ? _uri.LocalPath : _uri.OriginalString;

        public override string ToString() => _uri.IsAbsoluteUri ? _uri.AbsoluteUri : _uri.OriginalString;
    }
}
