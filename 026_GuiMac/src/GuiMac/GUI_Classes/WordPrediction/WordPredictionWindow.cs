/*
 * Window for word prediction, titled from resources when it is created from its native handle.
 */
using Terms;
using AppKit;
using Foundation;
using GuiMac.GUI_Classes.CommandComposerBar;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;
using Util;

using System.ComponentModel;

namespace GuiMac.GUI_Classes.WordPrediction
{
    [Register("WordPredictionWindow")]
    public class WordPredictionWindow : NSWindow
    {
        public WordPredictionWindow(NativeHandle handle) : base(handle)
        {
            Title = Resources.WordPredictionLabel;
        }

        /// <summary>
        /// Both overrides return true so this window can take keyboard focus and become main
        /// regardless of its style.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get
            {
                return true;
            }
        }

        public override bool CanBecomeMainWindow
        {
            get
            {
                return true;
            }
        }

        public override void BecomeKeyWindow()
        {
            base.BecomeKeyWindow();
            // Cursor rectangles are rebuilt each time the window becomes key.
            this.ResetCursorRects();
        }

        #region Releasse Designer Outlets
        void ReleaseDesignerOutlets()
        {
        }
        #endregion
    }
}
