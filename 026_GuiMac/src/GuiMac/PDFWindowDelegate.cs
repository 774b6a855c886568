/*
 * Window delegate that keeps the PDF window on all Spaces and intercepts closing. The close button
 * only shows a confirmation, and confirming closes the window and tells the parent controller.
 */
using AppKit;
using Foundation;
using GuiMac.Utils;

namespace GuiMac
{
    public class PDFWindowDelegate : NSWindowDelegate
    {
        readonly ViewController _parent;
        public NSWindow Window { get; private set; }

        public PDFWindowDelegate(NSWindow window, ViewController parent)
        {
            Window = window;
            Window.CollectionBehavior |= NSWindowCollectionBehavior.CanJoinAllSpaces;
            _parent = parent;
        }

        public override bool WindowShouldClose(NSObject sender)
        {
            ShowCloseWindowDialog();
            // Returning false always vetoes the native close; only CloseWindow actually closes the
            // window.
            return false;
        }

        public void ShowCloseWindowDialog()
        {
            AlertWindowUtils.ShowModalConfirmation(
                Resources.translateWarningCloseDescription,
                CloseWindow,
                null
            );
        }

        void CloseWindow()
        {
            Window.Close();
            _parent.ClosePdfWindow();
        }
    }
}
