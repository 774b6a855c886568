/*
 * Adapts NSPopover's close notification to a plain callback. A null callback makes closing do
 * nothing.
 */
using System;
using AppKit;
using Foundation;

namespace GuiMac.Utils;

public class PopoverDelegate : NSPopoverDelegate
{
    private readonly Action? _onDidClose;

    public PopoverDelegate(Action? onDidClose)
    {
        _onDidClose = onDidClose;
    }

    public override void DidClose(NSNotification notification)
    {
        _onDidClose?.Invoke();
    }
}
