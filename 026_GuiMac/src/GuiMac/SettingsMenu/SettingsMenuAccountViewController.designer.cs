using AppKit;
using Foundation;
using GuiMac.Utils;

namespace GuiMac.SettingsMenu;

partial class SettingsMenuAccountViewController
{
    [Outlet]
    private TrackableTextField AutoStartLabel { get; set; }

    [Outlet]
    private NSSwitch AutoStartSwitch { get; set; }

    [Outlet]
    private NSView AutoStartSwitchView { get; set; }

    [Outlet]
    private NSView AutoUpdateSwitchView { get; set; }

    [Outlet]
    private NSView BackgroundView { get; set; }

    [Outlet]
    private BlinkBox CloseAppBox { get; set; }

    [Outlet]
    private TrackableButton CloseAppButton { get; set; }

    [Outlet]
    private TrackableTextField CloseAppLabel { get; set; }

    [Outlet]
    private TrackableTextField HeaderLabel { get; set; }

    [Outlet]
    private BlinkBox LogoutAndCloseBox { get; set; }

    [Outlet]
    private TrackableButton LogoutAndCloseButton { get; set; }

    [Outlet]
    private TrackableTextField LogoutAndCloseLabel { get; set; }

    [Outlet]
    private TrackableTextField RememberMeLabel { get; set; }

    [Outlet]
    private NSSwitch RememberMeSwitch { get; set; }

    [Outlet]
    private NSView TopView { get; set; }

    private void ReleaseDesignerOutlets()
    {
        if (AutoStartLabel != null)
        {
            AutoStartLabel.Dispose();
            AutoStartLabel = null;
        }

        if (AutoStartSwitch != null)
        {
            AutoStartSwitch.Dispose();
            AutoStartSwitch = null;
        }

        if (BackgroundView != null)
        {
            BackgroundView.Dispose();
            BackgroundView = null;
        }

        if (CloseAppBox != null)
        {
            CloseAppBox.Dispose();
            CloseAppBox = null;
        }

        if (CloseAppButton != null)
        {
            CloseAppButton.Dispose();
            CloseAppButton = null;
        }

        if (CloseAppLabel != null)
        {
            CloseAppLabel.Dispose();
            CloseAppLabel = null;
        }

        if (HeaderLabel != null)
        {
            HeaderLabel.Dispose();
            HeaderLabel = null;
        }

        if (LogoutAndCloseBox != null)
        {
            LogoutAndCloseBox.Dispose();
            LogoutAndCloseBox = null;
        }

        if (LogoutAndCloseButton != null)
        {
            LogoutAndCloseButton.Dispose();
            LogoutAndCloseButton = null;
        }

        if (LogoutAndCloseLabel != null)
        {
            LogoutAndCloseLabel.Dispose();
            LogoutAndCloseLabel = null;
        }

        if (RememberMeLabel != null)
        {
            RememberMeLabel.Dispose();
            RememberMeLabel = null;
        }

        if (RememberMeSwitch != null)
        {
            RememberMeSwitch.Dispose();
            RememberMeSwitch = null;
        }

        if (TopView != null)
        {
            TopView.Dispose();
            TopView = null;
        }

        if (AutoUpdateSwitchView != null)
        {
            AutoUpdateSwitchView.Dispose();
            AutoUpdateSwitchView = null;
        }

        if (AutoStartSwitchView != null)
        {
            AutoStartSwitchView.Dispose();
            AutoStartSwitchView = null;
        }
    }
}
