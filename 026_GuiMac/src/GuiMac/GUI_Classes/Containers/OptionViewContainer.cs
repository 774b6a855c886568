/*
 * Abstract base view that gives each option container a tag, an image view and a trackable label.
 */
using System;
using AppKit;

namespace GuiMac.GUI_Classes.Containers
{
    public abstract class OptionViewContainer : NSView
    {
        public nint OptionTag { get; set; }
        public NSImageView ImageView { get; set; }
        public TrackableTextField Label { get; set; }
    }
}
