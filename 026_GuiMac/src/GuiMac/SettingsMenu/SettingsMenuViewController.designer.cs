using AppKit;
using Foundation;

namespace GuiMac.SettingsMenu
{
    [Register ("SettingsMenuViewController")]
    partial class SettingsMenuViewController
    {
        [Outlet]
        NSBox AboutBox { get; set; }

        [Outlet]
        TrackableButton AboutButton { get; set; }

        [Outlet]
        NSImageView AboutImageView { get; set; }

        [Outlet]
        TrackableTextField AboutLabel { get; set; }

        [Outlet]
        NSBox AccountBox { get; set; }

        [Outlet]
        TrackableButton AccountButton { get; set; }

        [Outlet]
        NSImageView AccountImageView { get; set; }

        [Outlet]
        TrackableTextField AccountLabel { get; set; }

        [Outlet]
        NSBox DownloadVoicesBox { get; set; }

        [Outlet]
        TrackableButton DownloadVoicesButton { get; set; }

        [Outlet]
        NSImageView DownloadVoicesImageView { get; set; }

        [Outlet]
        TrackableTextField DownloadVoicesLabel { get; set; }

        [Outlet]
        NSBox GeneralBox { get; set; }

        [Outlet]
        TrackableButton GeneralButton { get; set; }

        [Outlet]
        NSImageView GeneralImageView { get; set; }

        [Outlet]
        TrackableTextField GeneralLabel { get; set; }

        [Outlet]
        NSBox OptionsBox { get; set; }

        [Outlet]
        TrackableButton OptionsButton { get; set; }

        [Outlet]
        NSImageView OptionsImageView { get; set; }

        [Outlet]
        TrackableTextField OptionsLabel { get; set; }

        [Outlet]
        NSBox ShortcutsBox { get; set; }

        [Outlet]
        TrackableButton ShortcutsButton { get; set; }

        [Outlet]
        NSImageView ShortcutsImageView { get; set; }

        [Outlet]
        TrackableTextField ShortcutsLabel { get; set; }

        [Outlet]
        NSView SubviewContainer { get; set; }

        [Outlet]
        TrackableTextField TitleLabel { get; set; }

        [Outlet]
        NSBox ToolbarBox { get; set; }

        [Outlet]
        TrackableButton ToolbarButton { get; set; }

        [Outlet]
        NSImageView ToolbarImageView { get; set; }

        [Outlet]
        TrackableTextField ToolbarLabel { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (AboutBox != null) {
                AboutBox.Dispose ();
                AboutBox = null;
            }

            if (AboutButton != null) {
                AboutButton.Dispose ();
                AboutButton = null;
            }

            if (AboutImageView != null) {
                AboutImageView.Dispose ();
                AboutImageView = null;
            }

            if (AboutLabel != null) {
                AboutLabel.Dispose ();
                AboutLabel = null;
            }

            if (AccountBox != null) {
                AccountBox.Dispose ();
                AccountBox = null;
            }

            if (AccountButton != null) {
                AccountButton.Dispose ();
                AccountButton = null;
            }

            if (AccountImageView != null) {
                AccountImageView.Dispose ();
                AccountImageView = null;
            }

            if (AccountLabel != null) {
                AccountLabel.Dispose ();
                AccountLabel = null;
            }

            if (DownloadVoicesBox != null) {
                DownloadVoicesBox.Dispose ();
                DownloadVoicesBox = null;
            }

            if (DownloadVoicesButton != null) {
                DownloadVoicesButton.Dispose ();
                DownloadVoicesButton = null;
            }

            if (DownloadVoicesImageView != null) {
                DownloadVoicesImageView.Dispose ();
                DownloadVoicesImageView = null;
            }

            if (DownloadVoicesLabel != null) {
                DownloadVoicesLabel.Dispose ();
                DownloadVoicesLabel = null;
            }

            if (GeneralBox != null) {
                GeneralBox.Dispose ();
                GeneralBox = null;
            }

            if (GeneralButton != null) {
                GeneralButton.Dispose ();
                GeneralButton = null;
            }

            if (GeneralImageView != null) {
                GeneralImageView.Dispose ();
                GeneralImageView = null;
            }

            if (GeneralLabel != null) {
                GeneralLabel.Dispose ();
                GeneralLabel = null;
            }

            if (OptionsBox != null) {
                OptionsBox.Dispose ();
                OptionsBox = null;
            }

            if (OptionsButton != null) {
                OptionsButton.Dispose ();
                OptionsButton = null;
            }

            if (OptionsImageView != null) {
                OptionsImageView.Dispose ();
                OptionsImageView = null;
            }

            if (OptionsLabel != null) {
                OptionsLabel.Dispose ();
                OptionsLabel = null;
            }

            if (ShortcutsBox != null) {
                ShortcutsBox.Dispose ();
                ShortcutsBox = null;
            }

            if (ShortcutsButton != null) {
                ShortcutsButton.Dispose ();
                ShortcutsButton = null;
            }

            if (ShortcutsImageView != null) {
                ShortcutsImageView.Dispose ();
                ShortcutsImageView = null;
            }

            if (ShortcutsLabel != null) {
                ShortcutsLabel.Dispose ();
                ShortcutsLabel = null;
            }

            if (ToolbarBox != null) {
                ToolbarBox.Dispose ();
                ToolbarBox = null;
            }

            if (ToolbarButton != null) {
                ToolbarButton.Dispose ();
                ToolbarButton = null;
            }

            if (ToolbarImageView != null) {
                ToolbarImageView.Dispose ();
                ToolbarImageView = null;
            }

            if (ToolbarLabel != null) {
                ToolbarLabel.Dispose ();
                ToolbarLabel = null;
            }

            if (SubviewContainer != null) {
                SubviewContainer.Dispose ();
                SubviewContainer = null;
            }

            if (TitleLabel != null) {
                TitleLabel.Dispose ();
                TitleLabel = null;
            }
        }
    }
}
