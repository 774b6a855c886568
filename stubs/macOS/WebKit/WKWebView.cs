// Stand-in (macOS frameworks): WebKit's web view, with no web engine behind it: it keeps its configuration, loads and
// renders nothing and runs no script, so no page ever posts a message to a handler.
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
    /// <summary>
    /// Holds a web view's configuration: script preferences start as allowed, and the content
    /// controller keeps handlers by name and scripts in a list that nothing here reads back.
    /// </summary>
    public enum WKUserScriptInjectionTime : long
    {
        AtDocumentEnd = 1
    }

    public class WKUserScript : NSObject
    {
        public WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
        {
        }
    }

    public class WKScriptMessage : NSObject
    {
        public NSObject Body { get; }

        public string Name { get; }
    }

    public abstract class WKScriptMessageHandler : NSObject
    {
        public abstract void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    public class WKUserContentController : NSObject
    {
        readonly Dictionary<string, WKScriptMessageHandler> _handlers = new Dictionary<string, WKScriptMessageHandler>();
        readonly List<WKUserScript> _scripts = new List<WKUserScript>();

        public void AddScriptMessageHandler(WKScriptMessageHandler scriptMessageHandler, string name)
        {
            _handlers.Add(name, scriptMessageHandler);
        }

        public void AddUserScript(WKUserScript userScript)
        {
            _scripts.Add(userScript);
        }
    }

    public class WKPreferences : NSObject
    {
        public bool JavaScriptEnabled { get; set; } = true;

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }

    public class WKWebpagePreferences : NSObject
    {
        public bool AllowsContentJavaScript { get; set; } = true;
    }

    public class WKWebViewConfiguration : NSObject
    {
        public WKPreferences Preferences { get; set; } = new WKPreferences();

        public WKWebpagePreferences DefaultWebpagePreferences { get; set; } = new WKWebpagePreferences();

        public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
    }

    public class WKNavigation : NSObject
    {
    }

    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    public class WKWebView : NSView
    {
        public WKWebView()
        {
        }

        protected internal WKWebView(IntPtr handle) : base(handle)
        {
        }

        protected internal WKWebView(NativeHandle handle) : base(handle)
        {
        }

        public WKWebViewConfiguration Configuration { get; } = new WKWebViewConfiguration();

        public WKNavigation LoadRequest(NSUrlRequest request) => new WKNavigation();

        public WKNavigation LoadHtmlString(string htmlString, NSUrl baseUrl) => new WKNavigation();

        public void EvaluateJavaScript(NSString javascriptString, WKJavascriptEvaluationResult completionHandler)
        {
            // Unlike WebKit, which runs the script and passes back its value, this calls the
            // handler at once with a null result and an error.
            completionHandler?.Invoke(null, new NSError("The stand-in web view runs no script."));
        }

        public void StopLoading()
        {
        }
    }
}
