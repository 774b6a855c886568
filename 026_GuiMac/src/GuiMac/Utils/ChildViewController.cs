/*
 * Base view controller that keeps a typed reference to its parent controller, which the creator
 * sets through Parent.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GuiMac.Utils;

public abstract class ChildViewController<T> : NSViewController where T : NSViewController
{
	protected ChildViewController (NativeHandle handle) : base (handle)
	{
	}

	public T Parent { get; set; }
}
