/*
 * Shows an online service page in a web view for a toolbar button. Init chooses the URL from the
 * button's Id through the resource manager, sets a window delegate and loads the page. Loading
 * stops when the view disappears.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using Shared;
using WebKit;

namespace GuiMac;

[Register ("WebViewController")]
public class WebViewController : NSViewController
{
	private IResourceManager _resourceManager;
    private ILog _log;
	private ViewController _parent;
	private Button _button;
	private NSUrl _url;

	public WebViewController (NativeHandle handle) : base (handle)
	{
	}

	public void Init(ViewController parent, string profileLanguage, Button button)
	{
		_resourceManager = AppDelegate.GetAppDelegate().ResourceManager;
		_log         = AppDelegate.Log;
		_parent      = parent;
		_button      = button;

		// There is only one service at the moment
        if (button.Id == BName.MyData)
        {
			_url           = new NSUrl(_resourceManager.GetCloudServiceUrl(OnlineService.MyWord, profileLanguage));
            // The view must already be in a window here, because the delegate is set on
            // View.Window.
            View.Window.Delegate = new PDFWindowDelegate(View.Window, _parent);
        }

		// When no URL has been set, nothing is loaded and only a debug line is logged.
		if (_url != null)
		{
			var webRequest = new NSUrlRequest(_url); 
            WebView.LoadRequest(webRequest);
			_log.LogDebug(GetType(), $"Loading URL in web view: {_button.Id}");
		}
        else
        {
			_log.LogDebug(GetType(), "No URL found.");
        }
	}

    public override void ViewWillDisappear()
    {
	    base.ViewWillDisappear();
	    // Stop the web load when the window is closed
	    WebView?.StopLoading();
    }

    [Outlet]
	WKWebView WebView { get; set; }

	void ReleaseDesignerOutlets ()
	{
		if (WebView != null) {
			WebView.Dispose ();
			WebView = null;
		}
	}
}
