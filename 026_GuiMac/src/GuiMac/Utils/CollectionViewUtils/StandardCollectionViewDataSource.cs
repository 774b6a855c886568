/*
 * Base data source for a single-section collection view with one item per model. Each request
 * makes a StandardCollectionViewItem and attaches a view or controller that the setup function
 * builds for the row. Results are cached by row index when not null, so setup normally runs once
 * per row. Subclasses decide how the result is attached, and disposing the source disposes the
 * cached controllers.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GuiMac.Utils.CollectionViewUtils;

public abstract class StandardCollectionViewDataSource<TM, TI>(IList<TM> models, Func<TM, TI> setup) : NSCollectionViewDataSource
{
    protected readonly IList<TM> Models = models;
    protected readonly Func<TM, TI> Setup = setup;
    /// <summary>
    /// Keyed by row index rather than by model, so if Models is reordered a row keeps the view
    /// built earlier.
    /// </summary>
    protected readonly Dictionary<int, TI> Cache = new();
    
    protected abstract void AttachView(StandardCollectionViewItem item, TI viewItem);

    public override nint GetNumberOfSections(NSCollectionView cv)
    {
        return 1;
    }
        
    public override nint GetNumberofItems(NSCollectionView cv, nint section)
    {
        return Models.Count;
    }

    public override NSCollectionViewItem GetItem(NSCollectionView cv, NSIndexPath indexPath)
    {
        // Item is an nint, narrowed to int to index the model list.
        return CreateItem(cv, indexPath, (int)indexPath.Item);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            foreach (TI value in Cache.Values)
            {
                // Only controllers are disposed here; cached plain views are just dropped from the
                // cache.
                if (value is NSViewController controller)
                {
                    controller.Dispose();
                }
            }
            Cache.Clear();
        }

        base.Dispose(disposing);
    }

    protected NSCollectionViewItem CreateItem(NSCollectionView cv, NSIndexPath indexPath, int row)
    {
        // The identifier must match a registered class; the default BuildCollectionView registers
        // StandardCollectionViewItem under this name.
        StandardCollectionViewItem item = (StandardCollectionViewItem)cv.MakeItem("StandardCollectionViewItem", indexPath);

        if (!Cache.TryGetValue(row, out TI? viewItem))
        {
            viewItem = Setup(Models[row]);
            if (viewItem != null)
            {
                Cache[row] = viewItem;
            }
        }

        // A null result from setup is not cached and leaves the item empty.
        if (viewItem != null)
        {
            AttachView(item, viewItem);
        }

        return item;
    }
}
