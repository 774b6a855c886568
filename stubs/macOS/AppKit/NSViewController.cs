// Stand-in (macOS frameworks): AppKit.NSViewController. Its view is loaded on first use (LoadView, then ViewDidLoad):
// the one a storyboard gives it, or the one of the nib it was made with (<name>.xib, with the controller as File's
// Owner), or else a plain view. It hears ViewWillAppear and the like from its window (see NSWindow), and when its
// view is added to a window's views (see NSView); a sheet is shown at once and nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        readonly List<NSViewController> _children = new List<NSViewController>();
        NSView _view;
        NSViewController _presenter;
        bool _viewLoaded;
        readonly string _nibName;
        readonly NSBundle _nibBundle;

        public NSViewController()
        {
        }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
            _nibName = nibNameOrNull;
            _nibBundle = nibBundleOrNull;
        }

        protected internal NSViewController(IntPtr handle) : base(handle)
        {
        }

        protected internal NSViewController(NativeHandle handle) : base(handle)
        {
        }

        public NSViewController(NSCoder coder) : base(coder)
        {
        }

        public CGSize PreferredContentSize { get; set; }

        public bool ViewLoaded => _viewLoaded;

        public NSView View
        {
            get
            {
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    if (_view == null)
                    {
                        LoadView();
                    }
                    if (_view != null)
                    {
                        _view.ViewController = this;
                    }
                    ViewDidLoad();
                }
                return _view;
            }
            set
            {
                _viewLoaded = true;
                _view = value;
                if (value != null)
                {
                    value.ViewController = this;
                }
            }
        }

        // Gives the view that a storyboard holds, to be loaded on first use.
        internal void SetViewFromNib(NSView view)
        {
            _view = view;
        }

        public NSViewController[] ChildViewControllers => _children.ToArray();

        NSViewController ParentViewController { get; set; }

        public virtual void LoadView()
        {
            if (_nibName != null && File.Exists(Path.Combine((_nibBundle ?? NSBundle.MainBundle).ResourcePath, _nibName + ".xib")))
            {
                new NSNib(_nibName, _nibBundle).InstantiateNibWithOwner(this, out _);
                return;
            }
            _view = new NSView();
        }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewWillAppear()
        {
        }

        public virtual void ViewDidAppear()
        {
        }

        public virtual void ViewWillDisappear()
        {
        }

        public virtual void ViewDidDisappear()
        {
        }

        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
        }

        public void AddChildViewController(NSViewController childViewController)
        {
            childViewController.RemoveFromParentViewController();
            _children.Add(childViewController);
            childViewController.ParentViewController = this;
        }

        public void RemoveFromParentViewController()
        {
            ParentViewController?._children.Remove(this);
            ParentViewController = null;
        }

        // A sheet is a window of its own in front of this controller's window.
        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            viewController._presenter = this;
            new NSWindow { ContentViewController = viewController }.MakeKeyAndOrderFront(this);
        }

        public void DismissViewController(NSViewController viewController)
        {
            if (viewController._presenter != null)
            {
                viewController._presenter = null;
                viewController.View.Window?.OrderOut(this);
            }
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        {
            DestinationController = destinationController;
        }

        public NSObject DestinationController { get; }
    }
}
