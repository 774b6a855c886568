using System;
using AppKit;
using CoreGraphics;
using Foundation;
using GuiMac.Utils;

namespace GuiMac.SettingsMenu;

[Register("SettingsMenuAboutViewController")]
public partial class SettingsMenuAboutViewController : ChildViewController<SettingsMenuViewController>
{
    public SettingsMenuAboutViewController(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Layer-backing is switched on first because an NSView's Layer is null until WantsLayer is
        // true.
        TopView.WantsLayer = true;
        TopView.Layer.BackgroundColor = NSColor.White.CGColor;

        BackgroundView.WantsLayer = true;
        BackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;

        HeaderLabel.ReadTextEvent += ReadTextEventHandler;
        CopyrightLabel.ReadTextEvent += ReadTextEventHandler;
        VersionLabel.ReadTextEvent += ReadTextEventHandler;
        EulaLabel.ReadTextEvent += ReadTextEventHandler;

        EulaButton.Activated += EulaButton_Activated;
        // Both handlers run on each click, in the order they were added: the URL opens, then the
        // blink plays.
        EulaButton.Activated += BlinkBox.Blink;

    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        ReTranslateGui();
    }

    private void ReTranslateGui()
    {
        HeaderLabel.StringValue = Resources.about;
        // The year comes from the clock when the pane appears, so it changes without a rebuild.
        CopyrightLabel.StringValue = $"Copyright © {DateTime.Now.Year} Calvavio MV";
        // Two spaces separate the localized title from the version reported by the parent's
        // resource manager.
        VersionLabel.StringValue = Resources.app_version_title + "  " + Parent.ResourceManager.GetAboutInfo().Version;

        EulaLabel.StringValue = Resources.Eula;
    }

    private void ReadTextEventHandler(object sender, string e)
    {
        // Forwards with this pane as sender, so the parent receives the pane rather than the
        // individual label.
        Parent?.ReadTextEventHandler(this, e);
    }

    private void EulaButton_Activated(object sender, EventArgs e)
    {
        Utility.OpenUrl(Resources.EulaUrl);
    }
}
