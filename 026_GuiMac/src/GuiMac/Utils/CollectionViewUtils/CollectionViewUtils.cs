/*
 * Helpers for building and adjusting vertical NSCollectionView lists hosted in a scroll view. The
 * BuildCollectionView overloads all lead into the array version. It creates a flow layout, sizes
 * the collection view to the scroll view's content, registers each item class under its type name,
 * and installs the view as the scroll view's document. The extension methods reload a single row
 * after a height change and hide it when that height is zero or less. They also set a layer-backed
 * background colour, and scroll so that the first item's height plus an offset sits above the
 * visible area.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace GuiMac.Utils.CollectionViewUtils;

using Type = System.Type;

public static class CollectionViewUtils
{
    /// <summary>
    /// Default for StandardCollectionViewDelegate's row spacing and top and bottom section insets.
    /// </summary>
    public const float DefaultPadding = 5f;
    public const float DefaultMinimumLineSpacing = 10f;

    public static NSCollectionView BuildCollectionView(NSScrollView contentScrollView, Type[] itemTypes, float minimumLineSpacing = DefaultMinimumLineSpacing)
    {
        // Zero interitem spacing with vertical scrolling gives a single column once items are as
        // wide as the view.
        NSCollectionViewFlowLayout layout = new NSCollectionViewFlowLayout
        {
            MinimumLineSpacing = minimumLineSpacing,
            MinimumInteritemSpacing = 0f,
            ScrollDirection = NSCollectionViewScrollDirection.Vertical
        };

        // The frame starts at the scroll view's current content size, and the autoresizing mask
        // makes it follow later resizes.
        NSCollectionView collectionView = new NSCollectionView
        {
            CollectionViewLayout = layout,
            BackgroundView = new NSView(),
            Frame = new CGRect(0, 0, contentScrollView.ContentSize.Width, contentScrollView.ContentSize.Height),
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable
        };

        foreach (Type itemType in itemTypes)
        {
            // The identifier is the short type name and must match the name later passed to
            // MakeItem, as StandardCollectionViewDataSource does with StandardCollectionViewItem.
            collectionView.RegisterClassForItem(itemType, new NSString(itemType.Name));
        }

        // Making the collection view the document view is what lets EnclosingScrollView find this
        // scroll view later.
        contentScrollView.DocumentView = collectionView;
        contentScrollView.ScrollerStyle = NSScrollerStyle.Overlay;
        contentScrollView.AutohidesScrollers = true;
        contentScrollView.HasVerticalScroller = true;
        return collectionView;
    }
        
    public static NSCollectionView BuildCollectionView(NSScrollView contentScrollView,Type itemType, float minimumLineSpacing = DefaultMinimumLineSpacing)
    {
        return BuildCollectionView(contentScrollView, [itemType], minimumLineSpacing);
    }

    public static NSCollectionView BuildCollectionView(NSScrollView contentScrollView, float minimumLineSpacing = DefaultMinimumLineSpacing)
    {
        // This default item class is the one StandardCollectionViewDataSource creates its items
        // from.
        Type type = typeof(StandardCollectionViewItem);
        return BuildCollectionView(contentScrollView, type, minimumLineSpacing);
    }
        
    public static void NotifyItemHeightChanged(this NSCollectionView collectionView, int row, Func<int, nfloat> heightForRow)
    {
        // The section is always 0, matching the single section the data sources report.
        NSIndexPath indexPath = NSIndexPath.FromItemSection(row, 0);
        NSSet<NSIndexPath> indexPathSet = new NSSet<NSIndexPath>(indexPath);
            
        // since we are manipulation the view, we need to do this on the main thread
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            collectionView.PerformBatchUpdates(() =>
            {
                collectionView.ReloadItems(indexPathSet);

            }, (_) =>
            {
                // Invalidating makes the layout ask its delegate for sizes again, so the new
                // height takes effect.
                collectionView.CollectionViewLayout?.InvalidateLayout();
                    
                // GetItem returns null for rows that are not currently displayed, so only visible
                // items are changed here.
                NSCollectionViewItem? item = collectionView.GetItem(row);
                if (item != null)
                {
                    // A height of zero or less hides the item and sets its alpha to 0; for
                    // example, heightForRow(3) returning 0 hides row 3. StandardCollectionViewItem
                    // resets both properties on reuse.
                    bool hidden = heightForRow(row) <= 0;
                    item.View.Hidden = hidden;
                    item.View.AlphaValue = hidden ? 0 : 1;
                }
            });
        });
    }

    /// <summary>
    /// This might be broken, better to set Frame and Color instead
    /// </summary>
    /// <param name="collectionView"></param>
    /// <param name="color"></param>
    public static void SetBackgroundColor(this NSCollectionView collectionView, NSColor color)
    {
        // The background view and its layer are created only when missing, then the colour goes on
        // the layer.
        collectionView.BackgroundView ??= new NSView();
        collectionView.BackgroundView.WantsLayer = true;
        collectionView.BackgroundView.Layer ??= new CALayer();
        collectionView.BackgroundView.Layer.BackgroundColor = color.CGColor;
    }

    /// <summary>
    /// Scroll the collection view from the top by the height of the first item plus the specified offset.
    /// </summary>
    public static void ScrollFromTopByFirstItemHeight(NSCollectionView collectionView, double offset)
    {
        NSScrollView? scrollView = collectionView.EnclosingScrollView;
        if (scrollView == null)
        {
            return;
        }
        
        nfloat firstItemHeight = 0;
        NSIndexPath first = NSIndexPath.FromItemSection(0, 0);
        // The height is taken from the layout attributes first, which exist even for items that
        // are not on screen.
        NSCollectionViewLayoutAttributes? attributes = collectionView.CollectionViewLayout?.GetLayoutAttributesForItem(first);
        if (attributes != null)
        {
            firstItemHeight = attributes.Frame.Height;
        }

        if (firstItemHeight <= 0)
        {
            // Falls back to the live item's bounds when the layout gives no positive height.
            NSCollectionViewItem? item = collectionView.GetItem(0);
            if (item?.View != null)
            {
                firstItemHeight = item.View.Bounds.Height;
            }
        }

        // With no height found from either source, the scroll position is left unchanged.
        if (firstItemHeight <= 0)
        {
            return;
        }

        // Negative totals clamp to 0; for example, a height of 40 with an offset of -50 gives a
        // target of 0.
        double target = System.Math.Max(0, firstItemHeight + offset);
        NSClipView clip = scrollView.ContentView;
        CGRect doc = clip.DocumentRect;
        nfloat viewport = clip.Bounds.Height;
        // This is the largest valid origin, and taking the max with doc.Y covers documents shorter
        // than the viewport.
        nfloat minY = (nfloat)System.Math.Max(doc.GetMaxY() - viewport, doc.Y);
        // Flipped documents measure down from doc.Y; unflipped ones measure from the bottom, so
        // the target is subtracted from the top-aligned origin.
        nfloat y = clip.DocumentView?.IsFlipped == true
            ? doc.Y + (nfloat)target
            : (nfloat)(doc.GetMaxY() - viewport - target);
        // Example, flipped: doc.Y 0, height 500, viewport 200, first item 60, offset 10 gives y
        // 70, which is within the range [0, 300].
        y = (nfloat)System.Math.Max(doc.Y, System.Math.Min(y, minY));
        CGPoint point = new CGPoint(clip.Bounds.X, y);
        clip.ScrollToPoint(point);
        // Updates the scrollers to match the new clip position.
        scrollView.ReflectScrolledClipView(clip);
    }
}
