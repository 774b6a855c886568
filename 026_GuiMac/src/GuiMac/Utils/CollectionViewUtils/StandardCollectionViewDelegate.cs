/*
 * Flow-layout delegate that makes every item one fixed height and as wide as the visible area.
 * Padding serves both as the spacing between rows and as the section's top and bottom inset.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GuiMac.Utils.CollectionViewUtils;

public class StandardCollectionViewDelegate(float rowHeight, float padding = CollectionViewUtils.DefaultPadding) : NSCollectionViewDelegateFlowLayout
{
    protected readonly nfloat RowHeight = rowHeight;
    protected readonly nfloat Padding = padding;

    public override CGSize SizeForItem(NSCollectionView cv, NSCollectionViewLayout layout, NSIndexPath indexPath)
    {
        return new CGSize(GetWidthForItem(cv), RowHeight);
    }

    /// <summary>
    /// The delegate's value replaces the layout's MinimumLineSpacing, including any value given to
    /// BuildCollectionView.
    /// </summary>
    public override nfloat MinimumLineSpacing(NSCollectionView cv, NSCollectionViewLayout layout, nint section)
    {
        return Padding;
    }

    public override NSEdgeInsets InsetForSection(NSCollectionView cv, NSCollectionViewLayout layout, nint section)
    {
        return new NSEdgeInsets(Padding, 0, Padding, 0);
    }
        
    protected nfloat GetWidthForItem(NSCollectionView cv)
    {
        NSScrollView? enclosingScroll = cv.EnclosingScrollView;
        // Uses the scroll view's content width when enclosed, otherwise the collection view's own
        // bounds; for example, width 320 and RowHeight 44 give 320×44 items.
        return enclosingScroll == null ? cv.Bounds.Width : enclosingScroll.ContentSize.Width;
    }
}
