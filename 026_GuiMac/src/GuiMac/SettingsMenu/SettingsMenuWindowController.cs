/*
 * Lets the settings window clean up when it closes. The window controller adds nothing to its base
 * class. The delegate makes the window join all Spaces and collects child windows registered
 * through AddChildWindow. When the window closes, it tells the settings controller's Parent,
 * closes the child windows, then waits for the voice download page if one is set.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Collections.Generic;

namespace GuiMac.SettingsMenu
{
    public partial class SettingsMenuWindowController : NSWindowController
    {
        public SettingsMenuWindowController (NativeHandle handle) : base (handle)
        {
        }
    }

    public class SettingsMenuWindowDelegate : NSWindowDelegate
    {
        private readonly HashSet<NSWindow> _childWindows;
        public NSWindow Window { get; private set; }
        public VoiceDownloadViewController VoiceDownloadViewController { get; set; }
        public SettingsMenuWindowDelegate(NSWindow window)
        {
            Window = window;
            // CanJoinAllSpaces is added to the existing behavior flags, so the window appears on
            // every Space without losing its other settings.
            window.CollectionBehavior = window.CollectionBehavior | NSWindowCollectionBehavior.CanJoinAllSpaces;
            _childWindows = new HashSet<NSWindow>();
        }

        /// <summary>
        /// Does nothing unless the window shows a SettingsMenuViewController that has a Parent.
        /// </summary>
        public override async void WillClose(NSNotification notification)
        {
            if (Window.ContentViewController is not SettingsMenuViewController settingsMenuViewController
                || settingsMenuViewController.Parent == null)
            {
                return;
            }
            
            settingsMenuViewController.Parent.SettingsMenuAboutToClose();
            // An exception while closing one child window is swallowed, so the rest still get
            // closed.
            foreach (var childWindow in _childWindows)
            {
                try
                {
                    childWindow.Close();
                }
                catch(Exception)
                {
                    //ignored
                }
            }

            // WillClose is async void, so AppKit does not wait for this await to finish.
            if (VoiceDownloadViewController != null)
            {
                await VoiceDownloadViewController.IsClosed();
            }
        }

        /// <summary>
        /// Registers a window to be closed together with the settings window; the HashSet ignores a
        /// window added twice.
        /// </summary>
        public void AddChildWindow(NSWindow window)
        {
            _childWindows.Add(window);
        }
    }
}
