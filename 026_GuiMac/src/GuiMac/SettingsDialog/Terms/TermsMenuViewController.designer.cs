using Foundation;

namespace GuiMac.SettingsDialog.Terms
{
    partial class TermsMenuViewController
    {
        [Outlet]
        AppKit.NSView BackgroundView { get; set; }

        [Outlet]
        TrackablePopUpButton CategoryPopUpButton { get; set; }

        [Outlet]
        TrackableTextField HeaderLabel { get; set; }

        [Outlet]
        TrackableButton OptionsButton { get; set; }

        [Outlet]
        AppKit.NSSearchField SearchTextField { get; set; }

        [Outlet]
        AppKit.NSCollectionView TermsCollectionView { get; set; }

        [Outlet]
        AppKit.NSScrollView TermsScrollView { get; set; }

        [Outlet]
        AppKit.NSBox TopView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (CategoryPopUpButton != null)
            {
                CategoryPopUpButton.Dispose();
                CategoryPopUpButton = null;
            }

            if (HeaderLabel != null)
            {
                HeaderLabel.Dispose();
                HeaderLabel = null;
            }

            if (OptionsButton != null)
            {
                OptionsButton.Dispose();
                OptionsButton = null;
            }

            if (SearchTextField != null)
            {
                SearchTextField.Dispose();
                SearchTextField = null;
            }

            if (TermsCollectionView != null)
            {
                TermsCollectionView.Dispose();
                TermsCollectionView = null;
            }

            if (TermsScrollView != null)
            {
                TermsScrollView.Dispose();
                TermsScrollView = null;
            }

            if (TopView != null)
            {
                TopView.Dispose();
                TopView = null;
            }

            if (BackgroundView != null)
            {
                BackgroundView.Dispose();
                BackgroundView = null;
            }
        }
    }
}
