// Stand-in (macOS frameworks): AppKit's collection, table and outline views with their data sources and delegates.
// No layout pass runs: a collection view makes an item when the code asks for one (MakeItem, from the class
// registered for the identifier) and knows it by its index path afterwards; an outline view's rows are the top
// level items of its data source; selecting a row tells the delegate.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public struct NSEdgeInsets
    {
        public NFloat Top;
        public NFloat Left;
        public NFloat Bottom;
        public NFloat Right;

        public NSEdgeInsets(NFloat top, NFloat left, NFloat bottom, NFloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }
    }

    public enum NSCollectionViewScrollDirection : long
    {
        Vertical = 0
    }

    public static class NSCollectionElementKind
    {
        public static NSString SectionHeader { get; } = new NSString("UICollectionElementKindSectionHeader");
    }

    public class NSCollectionViewLayoutAttributes : NSObject
    {
        public CGRect Frame { get; set; }
    }

    public class NSCollectionViewLayout : NSObject
    {
        public void InvalidateLayout()
        {
        }

        public NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath) => new NSCollectionViewLayoutAttributes();
    }

    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
        public CGSize ItemSize { get; set; }

        public NFloat MinimumInteritemSpacing { get; set; }

        public NFloat MinimumLineSpacing { get; set; }

        public NSEdgeInsets SectionInset { get; set; }

        public NSCollectionViewScrollDirection ScrollDirection { get; set; }
    }

    public class NSCollectionViewGridLayout : NSCollectionViewLayout
    {
        public NSEdgeInsets Margins { get; set; }

        public nint MaximumNumberOfColumns { get; set; }

        public CGSize MinimumItemSize { get; set; }

        public CGSize MaximumItemSize { get; set; }

        public NFloat MinimumInteritemSpacing { get; set; }

        public NFloat MinimumLineSpacing { get; set; }
    }

    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem()
        {
        }

        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull)
        {
        }

        protected NSCollectionViewItem(NSObjectFlag t)
        {
        }

        public NSCollectionViewItem(NSCoder coder) : base(coder)
        {
        }

        protected internal NSCollectionViewItem(IntPtr handle) : base(handle)
        {
        }

        protected internal NSCollectionViewItem(NativeHandle handle) : base(handle)
        {
        }

        public virtual bool Selected { get; set; }
    }

    public class NSCollectionViewDataSource : NSObject
    {
        public virtual nint GetNumberOfSections(NSCollectionView collectionView) => 1;

        public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;

        public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;

        public virtual NSView GetView(NSCollectionView collectionView, NSString kind, NSIndexPath indexPath) => null;
    }

    public class NSCollectionViewDelegate : NSObject
    {
        public virtual void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
        }

        public virtual void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
        }

        public virtual void WillDisplayItem(NSCollectionView collectionView, NSCollectionViewItem item, NSIndexPath indexPath)
        {
        }
    }

    public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
    {
        public virtual CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) => CGSize.Empty;

        public virtual NSEdgeInsets InsetForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => default;

        public virtual NFloat MinimumLineSpacing(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => 0;

        public virtual CGSize ReferenceSizeForHeader(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => CGSize.Empty;
    }

    public class NSCollectionView : NSView
    {
        readonly Dictionary<string, Type> _itemClasses = new Dictionary<string, Type>();
        readonly Dictionary<NSIndexPath, NSCollectionViewItem> _items = new Dictionary<NSIndexPath, NSCollectionViewItem>();

        public NSCollectionView()
        {
        }

        protected internal NSCollectionView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSCollectionView(NativeHandle handle) : base(handle)
        {
        }

        public NSCollectionViewDataSource DataSource { get; set; }

        public NSCollectionViewDelegate Delegate { get; set; }

        public NSCollectionViewLayout CollectionViewLayout { get; set; }

        public NSView BackgroundView { get; set; }

        public NSScrollView EnclosingScrollView
        {
            get
            {
                for (var view = Superview; view != null; view = view.Superview)
                {
                    if (view is NSScrollView scrollView)
                    {
                        return scrollView;
                    }
                }
                return null;
            }
        }

        public void RegisterClassForItem(Type itemClass, string identifier)
        {
            _itemClasses[identifier] = itemClass;
        }

        public void RegisterClassForItem(Type itemClass, NSString identifier) => RegisterClassForItem(itemClass, identifier.ToString());

        public NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath)
        {
            if (!_itemClasses.TryGetValue(identifier, out var type))
            {
                throw new InvalidOperationException($"No class is registered for the item identifier '{identifier}'");
            }
            var item = (NSCollectionViewItem)Activator.CreateInstance(type);
            _ = item.View; // an item comes with its view (and the outlets of its nib) loaded
            _items[indexPath] = item;
            return item;
        }

        public NSView MakeSupplementaryView(NSString elementKind, string identifier, NSIndexPath indexPath) => new NSView();

        public NSCollectionViewItem GetItem(nint index) => _items.TryGetValue(NSIndexPath.FromItemSection(index, 0), out var item) ? item : null;

        public void ReloadData()
        {
            _items.Clear();
        }

        public void ReloadItems(NSSet<NSIndexPath> indexPaths)
        {
        }

        public void PerformBatchUpdates(Action updates, Action<bool> completionHandler)
        {
            updates?.Invoke();
            completionHandler?.Invoke(true);
        }

        public void ScrollPoint(CGPoint point)
        {
        }
    }

    public class NSTableColumn : NSObject
    {
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView()
        {
        }

        protected internal NSTableCellView(IntPtr handle) : base(handle)
        {
        }
    }

    public class NSTableView : NSControl
    {
        public NSTableView()
        {
        }

        protected internal NSTableView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSTableView(NativeHandle handle) : base(handle)
        {
        }

        public NSColor BackgroundColor { get; set; }

        public nint SelectedRow { get; private set; } = -1;

        public virtual void ReloadData()
        {
        }

        public nint GetRow(CGPoint point) => -1;

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            SelectedRow = row;
            SelectionDidChange();
        }

        public void DeselectAll(NSObject sender)
        {
            SelectedRow = -1;
            SelectionDidChange();
        }

        internal virtual void SelectionDidChange()
        {
        }
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;

        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;

        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

        public virtual void SelectionDidChange(NSNotification notification)
        {
        }
    }

    public class NSOutlineView : NSTableView
    {
        public NSOutlineView()
        {
        }

        protected internal NSOutlineView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSOutlineView(NativeHandle handle) : base(handle)
        {
        }

        public NSOutlineViewDataSource DataSource { get; set; }

        public NSOutlineViewDelegate Delegate { get; set; }

        public NSObject ItemAtRow(nint row)
        {
            return DataSource != null && row >= 0 && row < DataSource.GetChildrenCount(this, null) ? DataSource.GetChild(this, row, null) : null;
        }

        internal override void SelectionDidChange()
        {
            Delegate?.SelectionDidChange(new NSNotification(this));
        }
    }
}
