/*
 * Drives the Account pane, with two switches for a remembered login and for launch at startup, and
 * two buttons that end the app, one of which logs out first. Switch states are read from their
 * sources each time the pane appears and written back when the user toggles them. The remember-me
 * switch also follows changes raised by the parent's resource manager. Labels get localized text
 * on each appearance and forward read-text events to the parent, and both buttons also trigger the
 * blink effect.
 */
using System;
using AppKit;
using Foundation;
using ResourceManager;
using GuiMac.Utils;

namespace GuiMac.SettingsMenu;

[Register("SettingsMenuAccountViewController")]
public partial class SettingsMenuAccountViewController : ChildViewController<SettingsMenuViewController>
{
    public SettingsMenuAccountViewController(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        TopView.WantsLayer = true;
        TopView.Layer.BackgroundColor = NSColor.White.CGColor;

        BackgroundView.WantsLayer = true;
        BackgroundView.Layer.BackgroundColor = NSColor.White.CGColor;

        HeaderLabel.ReadTextEvent += ReadTextEventHandler;
        RememberMeLabel.ReadTextEvent += ReadTextEventHandler;
        AutoStartLabel.ReadTextEvent += ReadTextEventHandler;
        LogoutAndCloseLabel.ReadTextEvent += ReadTextEventHandler;
        CloseAppLabel.ReadTextEvent += ReadTextEventHandler;

        RememberMeSwitch.Activated += RememberMeSwitch_Activated;
        AutoStartSwitch.Activated += AutoStartSwitch_Activated;


        LogoutAndCloseButton.Activated += LogoutAndCloseButton_Activated;
        CloseAppButton.Activated += CloseAppButton_Activated;

        LogoutAndCloseButton.Activated += BlinkBox.Blink;
        CloseAppButton.Activated += BlinkBox.Blink;

        // Keeps the switch in step when the remember-me flag is changed from somewhere other than
        // this pane.
        Parent.ResourceManager.RememberMeChanged += RememberMeChangedCalled;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        ReTranslateGui();
        // Switch State is an nint, so the enum values are cast; it is On exactly when the stored
        // flag is true.
        RememberMeSwitch.State = Parent.ResourceManager.GetRememberMe() ? (nint)NSCellStateValue.On : (nint)NSCellStateValue.Off;
        // Uses this controller's type, the same argument given to the register and remove calls
        // below.
        AutoStartSwitch.State = (AppDelegate.IsAppRegisteredForStartup(GetType())) ? (nint)NSCellStateValue.On : (nint)NSCellStateValue.Off;
    }

    private void ReTranslateGui()
    {
        HeaderLabel.StringValue = Resources.menu_account;

        RememberMeLabel.StringValue = Resources.RememberMe;
        AutoStartLabel.StringValue = Resources.AutoStart;
        LogoutAndCloseLabel.StringValue = Resources.Signout;

        CloseAppLabel.StringValue = Resources.TerminateCDORDLabel;
    }

    private void ReadTextEventHandler(object sender, string e)
    {
        Parent?.ReadTextEventHandler(this, e);
    }

    private void RememberMeChangedCalled(object sender, bool value)
    {
        // Ignores the value argument and reads the flag back from the resource manager.
        RememberMeSwitch.State = Parent.ResourceManager.GetRememberMe() ? (nint)NSCellStateValue.On : (nint)NSCellStateValue.Off;

    }

    private void RememberMeSwitch_Activated(object sender, EventArgs e)
    {
        // The state is read after AppKit has toggled it, so this is the new value.
        var isOn = RememberMeSwitch.State == (nint)NSCellStateValue.On;

        var resourceManager = Parent.ResourceManager;
        // The new value is stored only through the parent's resource manager.
        resourceManager.SetRememberMe(isOn);
    }

    private void AutoStartSwitch_Activated(object sender, EventArgs e)
    {
        if (AutoStartSwitch.State == (nint)NSCellStateValue.On)
        {
            AppDelegate.RegisterAppToStartOnStartup(GetType());
        }
        else
        {
            AppDelegate.RemoveAppFromStartup(GetType());
        }
    }

    private void LogoutAndCloseButton_Activated(object sender, EventArgs e)
    {
        // Logout is called before termination is requested.
        AppDelegate.GetAppDelegate().renmeMexController.Logout();
        AppDelegate.Terminate();
    }

    private void LogoutAllDevicesButton_Activated(object sender, EventArgs e)
    {
    }

    private void CloseAppButton_Activated(object sender, EventArgs e)
    {
        AppDelegate.Terminate();
    }
}
