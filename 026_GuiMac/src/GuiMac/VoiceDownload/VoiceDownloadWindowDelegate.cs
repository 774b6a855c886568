/*
 * Window delegate that decides, when the voice download window closes, whether the app continues.
 * If at least one package is installed, or none are listed, the main window is shown again.
 * Otherwise the app terminates once the controller's close handling finishes.
 */
using AppKit;
using Foundation;
using GuiMac.VoiceDownload.Model;
using System.Collections.Generic;

namespace GuiMac.VoiceDownload;

public class VoiceDownloadWindowDelegate : NSWindowDelegate
{
    private NSWindow _window;
    private VoiceDownloadViewController _controller;
	private WindowController            _mainWindow;
	
	public VoiceDownloadWindowDelegate (NSWindow window, VoiceDownloadViewController controller, WindowController mainWindow)
    {
	    _window      = window;
	    // Lets the download window appear on every Space.
	    window.CollectionBehavior |= NSWindowCollectionBehavior.CanJoinAllSpaces;
	    _controller  = controller;
	    _mainWindow = mainWindow;
    }

    public override async void WillClose(NSNotification notification)
    {
	    if (CheckForInstalledPackage())
	    {
		    _mainWindow.ShowWindow(this);
		    await _controller.IsClosed();
		    return;
	    }
	    
	    
	    await _controller.IsClosed();
	    await AppDelegate.TerminateAsync();
    }

    private bool CheckForInstalledPackage()
    {
	    //check if at least one package is installed
	    List<PackageViewModel> packageViewModels = _controller.Packages;
	    if (packageViewModels is null || packageViewModels.Count == 0)
	    {
		    return true;
	    }
	    foreach (var packageViewModel in packageViewModels)
	    {
		    // Only a definite true counts; a null install state is treated as not installed.
		    if (packageViewModel.IsInstalled is true)
		    {
			    return true;
		    }
	    }

	    return false;
    }
}
