/*
 * Sizes term-word collection items as full-width rows. Item 0, the header, gets its own height and
 * every other item gets the shared row height.
 */
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using GuiMac.SettingsDialog.Terms;
using GuiMac.Utils.CollectionViewUtils;

namespace GuiMac
{
    public class MyTermWordsDelegate : StandardCollectionViewDelegate
    {
        private readonly NFloat _headerItemHeight;
        
        public MyTermWordsDelegate(float rowHeight, float headerItemHeight, float padding = 5f) : base(rowHeight, padding)
        {
            _headerItemHeight = headerItemHeight;
        }

        public override CGSize SizeForItem(NSCollectionView cv, NSCollectionViewLayout layout, Foundation.NSIndexPath indexPath)
        {
            // Prefers the scroll view's visible content width; without an enclosing scroll view,
            // the collection view's own width is used.
            var itemWidth = cv.EnclosingScrollView?.ContentSize.Width ?? cv.Bounds.Width;

            if (indexPath.Item == 0)
            {
                return new CGSize(itemWidth, _headerItemHeight);
            }

            
            return new CGSize(itemWidth, RowHeight);
        }
    }
}
