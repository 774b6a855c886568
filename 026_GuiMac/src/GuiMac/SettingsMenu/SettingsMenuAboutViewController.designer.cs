using AppKit;
using Foundation;
using GuiMac.Utils;

namespace GuiMac.SettingsMenu;

partial class SettingsMenuAboutViewController
{
    [Outlet]
    private NSView BackgroundView { get; set; }

    [Outlet]
    private TrackableTextField CopyrightLabel { get; set; }

    [Outlet]
    private BlinkBox EulaBox { get; set; }

    [Outlet]
    private TrackableButton EulaButton { get; set; }

    [Outlet]
    private TrackableTextField EulaLabel { get; set; }

    [Outlet]
    private TrackableTextField HeaderLabel { get; set; }

    [Outlet]
    private NSView TopView { get; set; }

    [Outlet]
    private TrackableTextField VersionLabel { get; set; }

    private void ReleaseDesignerOutlets()
    {
        if (BackgroundView != null)
        {
            BackgroundView.Dispose();
            BackgroundView = null;
        }

        if (CopyrightLabel != null)
        {
            CopyrightLabel.Dispose();
            CopyrightLabel = null;
        }

        if (EulaBox != null)
        {
            EulaBox.Dispose();
            EulaBox = null;
        }

        if (EulaButton != null)
        {
            EulaButton.Dispose();
            EulaButton = null;
        }

        if (EulaLabel != null)
        {
            EulaLabel.Dispose();
            EulaLabel = null;
        }

        if (HeaderLabel != null)
        {
            HeaderLabel.Dispose();
            HeaderLabel = null;
        }

        if (TopView != null)
        {
            TopView.Dispose();
            TopView = null;
        }

        if (VersionLabel != null)
        {
            VersionLabel.Dispose();
            VersionLabel = null;
        }
    }
}
