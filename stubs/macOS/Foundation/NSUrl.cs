// Stand-in (macOS frameworks): Foundation.NSUrl, a URL or a file URL made from a path; NSUrlRequest, a request for one.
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
            // isDir is ignored, so no trailing slash is added for a folder as NSUrl adds one.
            _uri = new Uri(System.IO.Path.GetFullPath(path));
        }

        NSUrl(Uri uri)
        {
            _uri = uri;
        }

        public static NSUrl FromString(string s)
        {
            return s != null && Uri.TryCreate(s, UriKind.RelativeOrAbsolute, out var uri) ? new NSUrl(uri) : null;
        }

        public string Path => _uri.IsAbsoluteUri ? _uri.LocalPath : _uri.OriginalString;

        public string Scheme => _uri.IsAbsoluteUri ? _uri.Scheme : null;

        public string LastPathComponent => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public string PathExtension => System.IO.Path.GetExtension(Path).TrimStart('.');

        public NSUrl Append(string pathComponent, bool isDirectory)
        {
            return _uri.IsFile
                ? new NSUrl(System.IO.Path.Combine(Path, pathComponent), isDirectory)
                : new NSUrl(ToString().TrimEnd('/') + "/" + pathComponent + (isDirectory ? "/" : ""));
        }

        public override string ToString() => _uri.IsAbsoluteUri ? _uri.AbsoluteUri : _uri.OriginalString;
    }

    public class NSUrlRequest : NSObject
    {
        /// <summary>
        /// The URL is dropped, whereas NSUrlRequest keeps it in Url.
        /// </summary>
        public NSUrlRequest(NSUrl url)
        {
        }
    }
}
